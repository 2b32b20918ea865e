namespace Shared.Enums;

public enum WindowType
{
    None,
    Achievements_Window,
    AutoSettingsBox,
    CharacterInfo,
    CollectionWindow,
    CraftWindow,
    GroupBox,
    GuildBox,
    InventoryBox,
    MagicWindow,
    MailWindow,
    MarketPreOrderWindow,
    MarketSellOrderWindow,
    MarketWindow,
    RankingBox,
}
