/*
 * List the game windows a quest target can point to; Description attributes give their spaced
 * display names. None, the zero member, is the default for QuestTargetInfo.Window.
 */
using System.ComponentModel;

namespace Shared.Enums;

public enum WindowType
{
    None,
    /// <summary>
    /// The member keeps its underscore, while its Description reads "Achievements Window".
    /// </summary>
    [Description("Achievements Window")]
    Achievements_Window,
    [Description("Auto Settings Box")]
    AutoSettingsBox,
    [Description("Character Info")]
    CharacterInfo,
    [Description("Collection Window")]
    CollectionWindow,
    [Description("Craft Window")]
    CraftWindow,
    [Description("Group Box")]
    GroupBox,
    [Description("Guild Box")]
    GuildBox,
    [Description("Inventory Box")]
    InventoryBox,
    [Description("Magic Window")]
    MagicWindow,
    [Description("Mail Window")]
    MailWindow,
    [Description("Market Pre Order Window")]
    MarketPreOrderWindow,
    [Description("Market Sell Order Window")]
    MarketSellOrderWindow,
    [Description("Market Window")]
    MarketWindow,
    [Description("Ranking Box")]
    RankingBox,
}
