/*
 * Looks up the display texts of one language, falling back to built-in English wherever the loaded
 * file has nothing. Load is the only way entries get in: it fills a LanguageKey table and a
 * case-insensitive name table from "Name=Text" lines. The indexer tries the loaded text first,
 * then the English table, and last the key's own name split into words, so every defined key gives
 * readable text. GetName and GetEnumDescription read the name table instead, each with its own
 * fallback to the value's name. Until Load has been called, every lookup gives English or a plain
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Shared.Enums;

namespace Shared;

/// <summary>
/// The texts of one language. English is built in; another language is a text file of
/// "Name=Text" lines read by Load, where Name is a LanguageKey ("Sell=Verkaufen"), an enum value as
/// Type.Value ("StatType.MaxDC=Max. Angriff") or the English name of a game object
/// ("Sword=Schwert"). Lines starting with '#' and lines without '=' are skipped, and "\n" in a
/// text stands for a line break. Anything the file leaves out falls back to English.
/// </summary>
public class LanguageFile
{
    /// <summary>
    /// Kept as a label only: no lookup here reads it, and Load takes an open reader rather than
    /// finding a file by this name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Filled by Load from lines whose name parses as a LanguageKey. An entry here beats English
    /// even when its text is empty, so "Sell=" shows nothing instead of "Sell".
    /// </summary>
    private readonly Dictionary<LanguageKey, string> Texts = new();
    /// <summary>
    /// Everything Load cannot take as a LanguageKey lands here: object names and "Type.Value" enum
    /// entries alike. OrdinalIgnoreCase makes "sword=..." and "Sword=..." the same entry, and the
    /// later line in the file replaces the earlier one.
    /// </summary>
    private readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Starts with both tables empty; nothing is read until Load is called.
    /// </summary>
    public LanguageFile(string name)
    {
        // Stored as given; nothing here checks it for null or empty.
        Name = name;
    }

    /// <summary>
    /// Never throws for a key: the loaded text wins, else GetEnglish answers. An undefined value
    /// cast to LanguageKey, e.g. 99999, is missing from both tables and its ToString is all digits,
    /// which GetEnglish returns unchanged as "99999".
    /// </summary>
    public string this[LanguageKey key] => Texts.TryGetValue(key, out string text) ? text : GetEnglish(key);

    /// <summary>
    /// The display name of a game object (an item, map, monster, NPC, spell, set ...): the
    /// object's own name, or its translation when the file has one. Null gives an empty string.
    /// </summary>
    public string GetName(object value)
    {
        // Works on any object through its ToString, so an object whose ToString gives its English
        // name is matched by that name. Both a null value and a ToString that gives null end up as
        // an empty string.
        string name = value?.ToString() ?? string.Empty;

        // The match ignores case, so a file line "sword=Schwert" translates "Sword". With no
        // entry, the name comes back exactly as the object wrote it; with one, the file's text
        // comes back as written.
        return Names.TryGetValue(name, out string text) ? text : name;
    }

    /// <summary>
    /// The display text of an enum value: the file's "Type.Value" entry, else its Description
    /// attribute, else the value's name (two unnamed "every one" filter values read "All").
    /// </summary>
    public string GetEnumDescription(Enum value)
    {
        // Stops here because value.GetType() on null would throw.
        if (value == null) return string.Empty;

        // Built from the enum type's short name without its namespace, so two enums with the same
        // type name in different namespaces share entries. An undefined value formats as its
        // number, giving keys like "ItemType.100".
        string name = $"{value.GetType().Name}.{value}";
        // The loaded file is checked before EnglishNames, so a file line "ItemType.100=Alle"
        // replaces the built-in "All". Either hit returns at once, before any reflection is done.
        if (Names.TryGetValue(name, out string text) || EnglishNames.TryGetValue(name, out text)) return text;

        // The field is looked up by the value's name; an undefined numeric value has no field, so
        // field is null and the value's digits are returned below.
        System.Reflection.FieldInfo field = value.GetType().GetField(value.ToString());
        // No Description attribute, or no field at all, leaves description null, which sends the
        // lookup on to the plain name.
        DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));

        // Last fallback: the enum member's own name, e.g. "MaxDC" when neither the file,
        // EnglishNames nor a Description attribute has text for it.
        return description?.Description ?? value.ToString();
    }

    /// <summary>
    /// Adds to the tables without clearing them, so several readers can be loaded in turn and later
    /// lines replace earlier ones with the same name. The reader is not disposed here; the caller
    /// keeps it.
    /// </summary>
    public void Load(TextReader reader)
    {
        string line;

        // ReadLine gives null at the end of the text, which ends the loop; empty lines go on to
        // the checks below.
        while ((line = reader.ReadLine()) != null)
        {
            // Only a '#' in the first column marks a comment; an indented line starting with
            // spaces and then '#' is read like any other line.
            if (line.StartsWith("#")) continue;

            // Splits at the first '=' only, so a text may hold '=' itself: "A=B=C" gives the name
            // "A" and the text "B=C".
            int index = line.IndexOf('=');
            // A result of -1 means no '=' (this covers empty lines), and 0 means the line starts
            // with '=', which would give an empty name; both are skipped.
            if (index <= 0) continue;

            // The name is trimmed, so "Sell = Verkaufen" still finds the key Sell.
            string name = line.Substring(0, index).Trim();
            // The text is not trimmed, so in "Sell = Verkaufen" it keeps its leading space. Only
            // the two characters backslash and n are replaced by a line break; any other backslash
            // sequence stays as written.
            string text = line.Substring(index + 1).Replace("\\n", "\n");

            // Enum.TryParse also accepts numbers, so "5=..." would land on whatever LanguageKey
            // has the value 5; the int check sends pure numbers, negatives included, to Names
            // instead. This generic TryParse is case-sensitive: "sell=..." misses the key Sell and
            // is stored as a name. "StatType.MaxDC" does not parse as a LanguageKey either, so it
            // also goes to Names.
            if (Enum.TryParse(name, out LanguageKey key) && !int.TryParse(name, out _))
                Texts[key] = text;
            else
                Names[name] = text;
        }
    }

    /// <summary>
    /// The built-in English text: the entry in English when the key has one (texts with format
    /// parameters, questions, sentences), else the key's name split into words
    /// ("AutoSortInventory" gives "Auto Sort Inventory", "Game_Menu_MailButton" gives
    /// "Game Menu Mail Button").
    /// </summary>
    private static string GetEnglish(LanguageKey key)
    {
        // A hand-written English text always wins over the split name; keys missing from English
        // fall through to the word splitting below.
        if (English.TryGetValue(key, out string text)) return text;

        // For a defined key this is its member name; for an undefined value it is the number,
        // which passes through the loop unchanged.
        string name = key.ToString();
        // The extra 8 characters are only room for the spaces that get inserted; the builder grows
        // if more are needed.
        StringBuilder builder = new StringBuilder(name.Length + 8);

        // Builds the result one character at a time, deciding only whether a space goes in before
        // each one.
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];

            // An underscore becomes a word break. At the start of the name, or right after a
            // space, it adds nothing, so "__A" gives "A" and "A__B" gives "A B".
            if (c == '_')
            {
                // Nothing trims the result, so a name ending in an underscore keeps a trailing
                // space.
                if (builder.Length > 0 && builder[builder.Length - 1] != ' ') builder.Append(' ');
                // The underscore itself is never copied. A capital right after it sees a space
                // already at the end of the builder, so in "Game_Menu" no second space goes in
                // before 'M'.
                continue;
            }

            // A capital starts a new word after a small letter ("AutoSort"), or ends a run of
            // capitals when a small letter follows it ("NPCSell" gives "NPC Sell").
            if (char.IsUpper(c) && i > 0 && builder.Length > 0 && builder[builder.Length - 1] != ' ' &&
                (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                builder.Append(' ');

            // Every character except '_' is copied as it is, so case and digits are kept and only
            // spaces are added. Trace for "EMailAddress": 'M' follows the capital 'E' and comes
            // before the small 'a', so a space goes in; 'A' follows the small 'l', so another
            // space goes in, giving "E Mail Address". "IPAddress" gives "IP Address", and
            // "Level2Up" gives "Level2 Up" because a capital after a digit starts a word.
            builder.Append(c);
        }

        // The result is returned each time without being cached, so the splitting is repeated on
        // every lookup of a key that is missing from English.
        return builder.ToString();
    }

    /// <summary>
    /// Values that stand for "every one" in the collection window's filters and have no name of
    /// their own.
    /// </summary>
    private static readonly Dictionary<string, string> EnglishNames = new()
    {
        ["ItemType.100"] = "All",
        ["StatType.30000000"] = "All",
    };

    /// <summary>
    /// Hand-written English for keys whose split name would read badly. None maps to "" so it never
    /// shows as "None". Texts with {n} are format strings for callers to fill, and the numbers do
    /// not always start at {0}: ConfirmChargeOrder uses only {1} and {2}, so a caller must pass at
    /// least three arguments. TryFormat hands back the raw text when the arguments fall short,
    /// where string.Format would throw. The &lt;C=...&gt; tags are passed on unchanged, and a
    /// translation has to keep the same placeholders to fill the same way.
    /// </summary>
    private static readonly Dictionary<LanguageKey, string> English = new()
    {
        [LanguageKey.None] = "",
        [LanguageKey.LogIn] = "Log In",
        [LanguageKey.EMailAddress] = "E-Mail Address:",
        [LanguageKey.Password] = "Password:",
        [LanguageKey.RememberDetails] = "Remember Details:",
        [LanguageKey.RequestResetPasswordKey] = "Forgot password? Request a reset key",
        [LanguageKey.SendResetPasswordKey] = "Send Reset Key",
        [LanguageKey.ResetPasswordKeySent] = "A reset key has been sent to your e-mail address.",
        [LanguageKey.PasswordChanged] = "Your password has been changed.",
        [LanguageKey.ResetPasswordKeyNotValid] = "That reset key is not valid.",
        [LanguageKey.AccountNotExists] = "No account with that e-mail address.",
        [LanguageKey.WrongPassword] = "Wrong password.",
        [LanguageKey.AlreadyLoggedIn] = "That account is already logged in.",
        [LanguageKey.AbandonQuestPrompt] = "Are you sure you want to abandon this quest?",
        [LanguageKey.AbandonQuestTitle] = "Abandon Quest",
        [LanguageKey.AcceptFriendsButton] = "Friend Requests: {0}",
        [LanguageKey.AccountBuffToggle] = "Turn the account buff {0}?",
        [LanguageKey.AccountName] = "Name",
        [LanguageKey.Achievement_Type_Collect_Gold] = "Collect {0:n0} gold.",
        [LanguageKey.Achievement_Type_Introduction] = "Welcome! Complete achievements to earn rewards.",
        [LanguageKey.Achievement_Type_Inventory_Counter] = "Fill {0:n0} inventory slots.",
        [LanguageKey.Achievement_Type_Item_Weight_Counter] = "Carry {0:n0} weight of items.",
        [LanguageKey.Achievement_Type_Items_Seen_Counter] = "Discover {0:n0} different items.",
        [LanguageKey.Achievement_Type_Kill_Counter] = "Defeat {0:n0} monsters.",
        [LanguageKey.Achievement_Type_Level_Counter] = "Reach level {0}.",
        [LanguageKey.Achievement_Type_Map_Died_Counter] = "Die {0:n0} times in events.",
        [LanguageKey.Achievement_Type_Map_Participate_Counter] = "Take part in {0:n0} events.",
        [LanguageKey.Achievement_Type_Map_Won_Counter] = "Win {0:n0} events.",
        [LanguageKey.Achievement_Type_Map_Won_Row_Counter] = "Win {0:n0} events in a row.",
        [LanguageKey.Achievement_Type_Monsters_Seen_Counter] = "Discover {0:n0} different monsters.",
        [LanguageKey.Achievement_Type_Online_Time_Counter] = "Play for {0}.",
        [LanguageKey.Achievement_Type_Shout_Counter] = "Shout {0:n0} times.",
        [LanguageKey.Achievement_Type_Spend_Gold] = "Spend {0:n0} gold.",
        [LanguageKey.Achievement_Type_Text_Message_Counter] = "Send {0:n0} chat messages.",
        [LanguageKey.Achievement_Type_Yer_Archer] = "Defeat {0:n0} monsters with a bow.",
        [LanguageKey.Achievements_Title] = "Achievements",
        [LanguageKey.AmountVariable] = "Amount: {0}",
        [LanguageKey.AttackModeIcon] = "Attack Mode: {0}",
        [LanguageKey.AutoBuffHelp] = "Used when their buff runs out.",
        [LanguageKey.AutoBuffInTown] = "Use buffs in town",
        [LanguageKey.AutoBuyCount] = "Auto buy: {0}",
        [LanguageKey.AutoBuyTown] = "Buy supplies in town",
        [LanguageKey.AutoDropHelp] = "Drag items here to choose which ones are dropped.",
        [LanguageKey.AutoHp] = "Health Potion",
        [LanguageKey.AutoHpValue] = "Use below {0}% health",
        [LanguageKey.AutoHuntingHelp1] = "Learn {0} to hunt automatically.",
        [LanguageKey.AutoHuntingHelp2] = "Auto hunting attacks nearby monsters and picks up their drops.",
        [LanguageKey.AutoHuntingHelp3] = "Potions and buffs are used as set in the auto settings.",
        [LanguageKey.AutoHuntingHelp4] = "When supplies run low the character returns to town.",
        [LanguageKey.AutoHuntingHelp5] = "Change these settings under {0}.",
        [LanguageKey.AutoMp] = "Mana Potion",
        [LanguageKey.AutoMpValue] = "Use below {0}% mana",
        [LanguageKey.AutoReconnect] = "Lost connection to the server, reconnecting in {0} seconds.",
        [LanguageKey.AutoRepairTown] = "Repair equipment in town",
        [LanguageKey.AutoReturnAmulet] = "Return to town when out of amulets",
        [LanguageKey.AutoReturnBagFull] = "Return to town when the bag is full",
        [LanguageKey.AutoReturnDurability] = "Return to town when equipment is worn out",
        [LanguageKey.AutoReturnHealth] = "Return to town when out of health potions",
        [LanguageKey.AutoReturnMana] = "Return to town when out of mana potions",
        [LanguageKey.AutoReturnPoison] = "Return to town when out of poison",
        [LanguageKey.AutoRunModeOff] = "Auto run is off.",
        [LanguageKey.AutoRunModeOn] = "Auto run is on.",
        [LanguageKey.AutoSellTown] = "Sell loot in town",
        [LanguageKey.AutoSetting] = "Auto Settings",
        [LanguageKey.AutoSettingCombat] = "Combat",
        [LanguageKey.AutoTeleportouttttstart] = "Teleport away when surrounded",
        [LanguageKey.Auto_Use] = "Auto Use",
        [LanguageKey.Banned] = "This account is banned for another {0} hours, {1} minutes and {2} seconds.",
        [LanguageKey.BannedDisconnected] = "You have been disconnected: this account is banned.",
        [LanguageKey.BannedPermanently] = "This account is banned permanently.",
        [LanguageKey.BannedWithReason] = "This account is banned.\nReason: {0}\nUntil: {1}\nTime left: {2} hours, {3} minutes and {4} seconds.",
        [LanguageKey.BuyAll] = "Buy All",
        [LanguageKey.CannotLogOut] = "You cannot log out during combat.",
        [LanguageKey.CannotQuitGame] = "You cannot quit the game during combat.",
        [LanguageKey.ChangeClassWindowText] = "Choose the class to change to (Warrior, Wizard, Taoist or Assassin).",
        [LanguageKey.CharacterExist] = "A character with this name already exists.",
        [LanguageKey.CharacterInfo] = "Character Info",
        [LanguageKey.CharacterName] = "Character Name",
        [LanguageKey.CharacterSelection] = "Character Selection",
        [LanguageKey.ClaimReward] = "Claim Reward",
        [LanguageKey.ClassRequirement] = "Class Required:",
        [LanguageKey.ClearButton] = "Clear",
        [LanguageKey.ClipMouse] = "Clip mouse",
        [LanguageKey.CombinationCost] = "Combination Cost",
        [LanguageKey.CombineGem] = "Combine Gem",
        [LanguageKey.CombineGemMessage] = "Combine {0} with {1}?",
        [LanguageKey.CompleteCollection] = "Complete Collection",
        [LanguageKey.ConfirmChargeOrder] = "Buy {1} game gold for {2}?",
        [LanguageKey.ConfirmPassword] = "Confirm Password",
        [LanguageKey.CraftNotAllMaterials] = "Not all the materials are in place.",
        [LanguageKey.CreateCharacterSelection] = "Create Character",
        [LanguageKey.CurrentSelectedItem] = "Selected Item",
        [LanguageKey.DeathMessage] = "You have died. Return to town?",
        [LanguageKey.DeathMessageFormat] = "You died at {0:T} on {1} at {2}.",
        [LanguageKey.DeathTitle] = "You Died",
        [LanguageKey.DebugLabel] = "Show debug information",
        [LanguageKey.DeleteCharacter] = "Delete {0}? You can confirm in {1} seconds.",
        [LanguageKey.DeleteCharacterAccept] = "Delete {0}? This cannot be undone.",
        [LanguageKey.DeleteCharacterSelection] = "Delete Character",
        [LanguageKey.Deleted] = "The character was deleted.",
        [LanguageKey.DisableHealthPotion] = "Health potions are not used",
        [LanguageKey.DisableManaPotion] = "Mana potions are not used",
        [LanguageKey.DisconnectedUser] = "The character is already logged in, please wait.",
        [LanguageKey.DrawDamageNumbers] = "Show damage numbers",
        [LanguageKey.DrawEffects] = "Show effects",
        [LanguageKey.DrawHealthBars] = "Show health bars",
        [LanguageKey.DrawItemNames] = "Show item names",
        [LanguageKey.DrawMonsterNames] = "Show monster names",
        [LanguageKey.DrawNPCNames] = "Show NPC names",
        [LanguageKey.DrawPlayerNames] = "Show player names",
        [LanguageKey.EXP] = "Experience",
        [LanguageKey.EditItem] = "Edit Item",
        [LanguageKey.EnterResetPasswordKey] = "Enter the reset key sent to your e-mail address.",
        [LanguageKey.Error] = "Error",
        [LanguageKey.ForSale] = "For Sale",
        [LanguageKey.ForcedPerspective] = "Fixed 1024 x 768 view",
        [LanguageKey.FriendRequestReceived] = "{0} wants to add you as a friend. Accept?",
        [LanguageKey.GP] = "Guild Points",
        [LanguageKey.GainLayoutGroup] = "Share experience with the group",
        [LanguageKey.GameGold] = "Game Gold",
        [LanguageKey.GameInterfaceCharacterButtonHint] = "Character",
        [LanguageKey.GameInterfaceF12ButtonHint] = "Options",
        [LanguageKey.GameInterfaceGameStoreButtonHint] = "Game Store",
        [LanguageKey.GameInterfaceInventoryButtonHint] = "Inventory",
        [LanguageKey.GameInterfaceMagicButtonHint] = "Magic",
        [LanguageKey.GameInterfaceQuestButtonHint] = "Quests",
        [LanguageKey.GameInterfaceSettingButtonHint] = "Settings",
        [LanguageKey.GameStoreItem] = "Game Store Item",
        [LanguageKey.Game_Menu_CollectionButton] = "Collection",
        [LanguageKey.Game_Menu_CraftButton] = "Craft",
        [LanguageKey.Game_Menu_GuildButton] = "Guild",
        [LanguageKey.Game_Menu_MailButton] = "Mail",
        [LanguageKey.Game_Menu_QuestButton] = "Quests",
        [LanguageKey.Game_Menu_RankingButton] = "Rankings",
        [LanguageKey.Game_Menu_StorageButton] = "Storage",
        [LanguageKey.Game_Menu_StoreButton] = "Game Store",
        [LanguageKey.GeneralTasks] = "General Tasks",
        [LanguageKey.GetExperience] = "You gained {1:n0} {2}.",
        [LanguageKey.GetExperienceWithTax] = "You gained {1:n0} {2} ({4:n0} went to your guild).",
        [LanguageKey.GlobalMute] = "Mute all sound",
        [LanguageKey.GroundScurried] = "Ground Scurry",
        [LanguageKey.GroupBox] = "Group",
        [LanguageKey.GroupInvite] = "Enter the name of the player to invite.",
        [LanguageKey.GroupJoin] = "{0} has joined the group.",
        [LanguageKey.GroupLeave] = "{0} has left the group.",
        [LanguageKey.GroupRecall] = "{0} is recalling you to {1}. Go?",
        [LanguageKey.GroupRecallRequest] = "Group Recall",
        [LanguageKey.GroupTitle] = "Group",
        [LanguageKey.GuildCost] = "Cost",
        [LanguageKey.GuildDisabled] = "Guild Creation: {0}",
        [LanguageKey.GuildForm] = "Enter a name for your guild.",
        [LanguageKey.GuildInvitation] = "Guild Invitation",
        [LanguageKey.GuildInviteFormat] = "You have been invited to join {0}. Accept?",
        [LanguageKey.GuildRemoveMember] = "Remove {0} from the guild? You can confirm in {1} seconds.",
        [LanguageKey.GuildRemoveMemberReady] = "Remove {0} from the guild?",
        [LanguageKey.GuildRemoveMemberTitle] = "Remove Member",
        [LanguageKey.GuildWarInstigatedAlert] = "Your guild is now at war with {0}!",
        [LanguageKey.Guild_Close] = "You have unsaved changes. Close anyway?",
        [LanguageKey.HandWeight] = "Hand Weight",
        [LanguageKey.HealthDisplayMode] = "Health in percent",
        [LanguageKey.HiddenInvItemWarning] = "This item is hidden from your inventory.",
        [LanguageKey.HowMuchExp] = "How much experience?",
        [LanguageKey.HuntingLog_Complete] = "Complete",
        [LanguageKey.HuntingLog_DamageDealt] = "Damage Dealt",
        [LanguageKey.HuntingLog_DamageTaken] = "Damage Taken",
        [LanguageKey.HuntingLog_DeathCount] = "Deaths",
        [LanguageKey.HuntingLog_FilterByDrop] = "Drop:",
        [LanguageKey.HuntingLog_FilterByMonster] = "Monster:",
        [LanguageKey.HuntingLog_Infinite] = "Unlimited",
        [LanguageKey.HuntingLog_KillCount] = "Kills",
        [LanguageKey.HuntingLog_Modifiers] = "Damage to the monster +{0}%, damage from the monster -{1}%, drop rate +{2:0%}, experience +{3:0%}",
        [LanguageKey.HuntingLog_Progress] = "Progress: {0:0.0%}",
        [LanguageKey.HuntingLog_Window] = "Hunting Log",
        [LanguageKey.IPAddress] = "IP Address",
        [LanguageKey.InLogOut] = "Log Out",
        [LanguageKey.InQuitGame] = "Quit Game",
        [LanguageKey.InactivityDisconnected] = "You have been disconnected for inactivity.",
        [LanguageKey.InvalidCharacter] = "The character could not be found.",
        [LanguageKey.InvalidInput] = "The name contains characters that are not allowed.",
        [LanguageKey.InventoryWeight] = "Your bag is too heavy.",
        [LanguageKey.InviteFriend] = "Add Friend",
        [LanguageKey.InviteGroup] = "{0} has invited you to a group. Join?",
        [LanguageKey.InviteTitle] = "Invite to Guild",
        [LanguageKey.IsOnline] = "Online",
        [LanguageKey.ItemBound] = "Bound",
        [LanguageKey.ItemBoundAndCannotBeMoved] = "This item is bound and cannot be moved.",
        [LanguageKey.ItemDeath] = "Lost on death",
        [LanguageKey.ItemDrop] = "Drop how many?",
        [LanguageKey.ItemFilterInfo] = "Choose which items are picked up.",
        [LanguageKey.ItemLabel] = "Item",
        [LanguageKey.ItemLocked] = "Locked",
        [LanguageKey.ItemNotMaterial] = "Cannot be used as a material",
        [LanguageKey.ItemRestrictedFromBeingMoved] = "This item cannot be traded on the market.",
        [LanguageKey.ItemSalvagePrice] = "Salvage Price",
        [LanguageKey.ItemWorthless] = "Worthless",
        [LanguageKey.KeyBinds] = "Key Binds",
        [LanguageKey.LastSold] = "Last Sold",
        [LanguageKey.Last_Seen] = "Last Seen",
        [LanguageKey.LeaveGuildBanner] = "Leave Guild",
        [LanguageKey.LeaveGuildConfirm] = "Leave the guild? You can confirm in {0} seconds.",
        [LanguageKey.LeaveGuildWarning] = "Are you sure you want to leave the guild? You can confirm in {0} seconds.",
        [LanguageKey.Level_Required] = "Level Required: {0}",
        [LanguageKey.Level_Required_Coloured] = "Level Required: <C={0}>{1}</C>",
        [LanguageKey.LevelUp] = "Congratulations, you have reached a new level!",
        [LanguageKey.LogOutQuaere] = "Do you want to log out?",
        [LanguageKey.LowestLivePrice] = "Lowest Price",
        [LanguageKey.MagicItemKnown] = "You already know this skill.",
        [LanguageKey.MagicItemNearLearn] = "You can learn this skill soon.",
        [LanguageKey.MagicItemRequirement] = "Requirement:",
        [LanguageKey.MagicItemUnknown] = "You have not learnt this skill.",
        [LanguageKey.MagicNotLearned] = "Not learnt",
        [LanguageKey.MailNotificationNewMails] = "You have new mail from {0}.",
        [LanguageKey.MailWindowTitle] = "Mail",
        [LanguageKey.MarketHistoryButton] = "History",
        [LanguageKey.MarketNone] = "None",
        [LanguageKey.MarketPreOrderButton] = "Buy Orders",
        [LanguageKey.MarketPreOrderBuyAmount] = "Amount",
        [LanguageKey.MarketPreOrderBuyPriceEach] = "Price Each",
        [LanguageKey.MarketPreOrderTitle] = "Buy Order",
        [LanguageKey.MarketPurchased] = "Bought",
        [LanguageKey.MarketRemainingOperations] = "How many?",
        [LanguageKey.MarketSellOrderButton] = "Sell Orders",
        [LanguageKey.MarketSellOrderButtonY] = "Sell Order",
        [LanguageKey.MarketSellOrderCountLabel] = "Orders: {0} / {1}",
        [LanguageKey.MarketSold] = "Sold",
        [LanguageKey.MaxCharacters] = "You cannot create any more characters.",
        [LanguageKey.MessageExpired] = "Expired",
        [LanguageKey.MessageWindowTitle] = "Message",
        [LanguageKey.MiningUses] = "Uses:",
        [LanguageKey.MonsterLevel] = "Level: {0}",
        [LanguageKey.MonstersList] = "Monsters",
        [LanguageKey.NPCAutoBuySetAmount] = "Auto Buy Amount",
        [LanguageKey.NPC_Repair] = "Repair",
        [LanguageKey.NPC_Sell] = "Sell",
        [LanguageKey.NameTextBox] = "Name",
        [LanguageKey.NewConnection] = "You have been disconnected: the account logged in elsewhere.",
        [LanguageKey.NextRankingUpdate] = "Soon",
        [LanguageKey.NoCharacter] = "Select a character first.",
        [LanguageKey.NotConnected] = "Not connected to the server.",
        [LanguageKey.NotExist] = "That character does not exist.",
        [LanguageKey.NotInStory] = "That character cannot be deleted now.",
        [LanguageKey.NotOnline] = "Offline",
        [LanguageKey.NoticeBoard] = "Notice Board",
        [LanguageKey.NoticeLengthText] = "{0} / {1}",
        [LanguageKey.OK] = "OK",
        [LanguageKey.Oblitterated] = "Obliterated",
        [LanguageKey.OneVSOne] = "Fight one monster at a time",
        [LanguageKey.OneVSOneKill] = "Finish the target before the next",
        [LanguageKey.OrderCancelConfirm] = "Cancel the order for {1} game gold costing {2}?",
        [LanguageKey.OrderPaid] = "Confirm payment of {2} for {1} game gold?",
        [LanguageKey.OrderPrice] = "Price",
        [LanguageKey.OrderQuantity] = "Quantity",
        [LanguageKey.OrderStatus] = "Status",
        [LanguageKey.OtherOptions] = "Other Options",
        [LanguageKey.PaymentFailed] = "The payment could not be completed.",
        [LanguageKey.PaymentFailedTitle] = "Payment Failed",
        [LanguageKey.PaymentMade] = "Paid",
        [LanguageKey.PetModeIcon] = "Pet Mode: {0}",
        [LanguageKey.PkPoints] = "PK Points",
        [LanguageKey.QuestCompleteReady] = "Ready to hand in.",
        [LanguageKey.QuestDescriptionChangeCredit] = "Change {0:n0} {1}.",
        [LanguageKey.QuestDescriptionChangeCreditInvalid] = "Change {0:n0} credit.",
        [LanguageKey.QuestDescriptionChangeGold] = "Change {0:n0} {1}.",
        [LanguageKey.QuestDescriptionChangeGoldInvalid] = "Change {0:n0} gold.",
        [LanguageKey.QuestDescriptionCollectItem] = "Collect {0} {1}.",
        [LanguageKey.QuestDescriptionCollectItemInvalid] = "Collect {0} items.",
        [LanguageKey.QuestDescriptionConsumeItem] = "Use {0} {1}.",
        [LanguageKey.QuestDescriptionConsumeItemInvalid] = "Use {0} items.",
        [LanguageKey.QuestDescriptionDropItem] = "Drop {0} {1}.",
        [LanguageKey.QuestDescriptionDropItemInvalid] = "Drop {0} items.",
        [LanguageKey.QuestDescriptionEnergyItem] = "Charge {0} {1}.",
        [LanguageKey.QuestDescriptionEnergyItemInvalid] = "Charge {0} items.",
        [LanguageKey.QuestDescriptionEquipItem] = "Equip {0} {1}.",
        [LanguageKey.QuestDescriptionEquipItemInvalid] = "Equip {0} items.",
        [LanguageKey.QuestDescriptionFullyWearItemSet] = "Wear the full {1} set.",
        [LanguageKey.QuestDescriptionFullyWearItemSetInvalid] = "Wear a full item set.",
        [LanguageKey.QuestDescriptionInspectItem] = "Inspect {0} {1}.",
        [LanguageKey.QuestDescriptionInspectItemInvalid] = "Inspect {0} items.",
        [LanguageKey.QuestDescriptionKillCount] = "Defeat {0} {1}.",
        [LanguageKey.QuestDescriptionKillInvalid] = "Defeat {0} monsters.",
        [LanguageKey.QuestDescriptionKillNPC] = "Defeat {0} {1}.",
        [LanguageKey.QuestDescriptionKillNPCInvalid] = "Defeat {0} targets.",
        [LanguageKey.QuestDescriptionOpenHorse] = "Summon {1}.",
        [LanguageKey.QuestDescriptionOpenHorseInvalid] = "Summon a mount.",
        [LanguageKey.QuestDescriptionOpenMap] = "Visit {0}.",
        [LanguageKey.QuestDescriptionOpenMapInvalid] = "Visit the map.",
        [LanguageKey.QuestDescriptionOpenWindow] = "Open the {0} window.",
        [LanguageKey.QuestDescriptionOpenWindowInvalid] = "Open the window.",
        [LanguageKey.QuestDescriptionSpendGold] = "Spend {0:n0} {1}.",
        [LanguageKey.QuestDescriptionSpendGoldInvalid] = "Spend {0:n0} gold.",
        [LanguageKey.QuestDescriptionWearItem] = "Wear {1}.",
        [LanguageKey.QuestDescriptionWearItemInvalid] = "Wear the item.",
        [LanguageKey.QuestDescription_DecipherItem_Multiple] = "Decipher {0} items.",
        [LanguageKey.QuestDescription_DecipherItem_Single] = "Decipher {0} {1}.",
        [LanguageKey.QuestDescription_Die_Multiple] = "Die {0} times.",
        [LanguageKey.QuestDescription_Die_Single] = "Die {0} times on {1}.",
        [LanguageKey.QuestDescription_DrawGame_Multiple] = "Draw {0} games.",
        [LanguageKey.QuestDescription_DrawGame_Single] = "Draw {0} games of {1}.",
        [LanguageKey.QuestDescription_KillMonster_Single] = "Defeat {0} {1}.",
        [LanguageKey.QuestDescription_LoseGame_Multiple] = "Lose {0} games.",
        [LanguageKey.QuestDescription_LoseGame_Single] = "Lose {0} games of {1}.",
        [LanguageKey.QuestDescription_MonsterHuntMap_Multiple] = "Hunt monsters on the marked maps.",
        [LanguageKey.QuestDescription_MonsterHuntMap_Single] = "Hunt monsters on {0}.",
        [LanguageKey.QuestDescription_NPCTalk_Multiple] = "Talk to {0} people.",
        [LanguageKey.QuestDescription_NPCTalk_Single] = "Talk to {1}.",
        [LanguageKey.QuestDescription_OpenWindow_Multiple] = "Open the marked windows.",
        [LanguageKey.QuestDescription_OpenWindow_Single] = "Open the {0} window.",
        [LanguageKey.QuestDescription_PickUpAny_Multiple] = "Pick up {0} items.",
        [LanguageKey.QuestDescription_PickUpAny_Single] = "Pick up {0} {1}.",
        [LanguageKey.QuestDescription_PickUpSpecific_Multiple] = "Pick up {0} of the listed items.",
        [LanguageKey.QuestDescription_PickUpSpecific_Single] = "Pick up {0} {1}.",
        [LanguageKey.QuestDescription_RandomHuntMap_Multiple] = "Hunt on a random marked map.",
        [LanguageKey.QuestDescription_RandomHuntMap_Single] = "Hunt on {0}.",
        [LanguageKey.QuestDescription_SmashToPickUpSpecific_Multiple] = "Smash and pick up {0} of the listed items.",
        [LanguageKey.QuestDescription_SmashToPickUpSpecific_Single] = "Smash and pick up {0} {1}.",
        [LanguageKey.QuestDescription_SmashToPickUp_Multiple] = "Smash and pick up {0} items.",
        [LanguageKey.QuestDescription_SmashToPickUp_Single] = "Smash and pick up {0} {1}.",
        [LanguageKey.QuestDescription_StartGame_Multiple] = "Start {0} games.",
        [LanguageKey.QuestDescription_StartGame_Single] = "Start {0} games of {1}.",
        [LanguageKey.QuestDescription_TreasureHuntMap_Multiple] = "Hunt for treasure on the marked maps.",
        [LanguageKey.QuestDescription_TreasureHuntMap_Single] = "Hunt for treasure on {0}.",
        [LanguageKey.QuestDescription_WinGame_Multiple] = "Win {0} games.",
        [LanguageKey.QuestDescription_WinGame_Single] = "Win {0} games of {1}.",
        [LanguageKey.QuestStatus] = "Status: {0}",
        [LanguageKey.QuitGameQuaere] = "Do you want to quit the game?",
        [LanguageKey.RankComboBox] = "Rank",
        [LanguageKey.Recalled] = "Recalled",
        [LanguageKey.ReelsUses] = "Uses:",
        [LanguageKey.Require] = "Requires:",
        [LanguageKey.ResetAccount] = "Reset Account",
        [LanguageKey.ResetPasswordKey] = "Reset Key",
        [LanguageKey.ResetToDefault] = "Reset to Default",
        [LanguageKey.Resizable] = "Resizable window",
        [LanguageKey.ReturnDeath] = "Return to town on death",
        [LanguageKey.Reutrntotown] = "Return to Town",
        [LanguageKey.SaveChanges] = "Save Changes",
        [LanguageKey.ScrollActive] = "{0}",
        [LanguageKey.SelectButton] = "Select a Key",
        [LanguageKey.SelectCharacterLimit] = "Characters: {0} / {1}",
        [LanguageKey.SellAmountLabel] = "Amount",
        [LanguageKey.SellPriceLabel] = "Price Each",
        [LanguageKey.ServerDisconnected] = "The connection to the server was lost.",
        [LanguageKey.ServerShutDown] = "The server is shutting down.",
        [LanguageKey.ShiftOpenChat] = "Shift + 1 opens the chat",
        [LanguageKey.ShowCompleted] = "Show Completed",
        [LanguageKey.ShowDrop] = "Show Drops",
        [LanguageKey.ShowDurabilityPanel] = "Show the durability panel",
        [LanguageKey.ShowPinnedQuests] = "Show Pinned Quests",
        [LanguageKey.SingleChangeClassWindowText] = "Change Class",
        [LanguageKey.SkillsWindowTitle] = "Skills",
        [LanguageKey.StartGame] = "Start Game",
        [LanguageKey.StopGroup] = "Group: {0}",
        [LanguageKey.StreamersWarning] = "Streamers: keep your payment details off screen.",
        [LanguageKey.TargetDeadMonsters] = "Target dead monsters",
        [LanguageKey.TaxLabel] = "Tax",
        [LanguageKey.TempDel] = "That character cannot be deleted yet.",
        [LanguageKey.TimeLeft] = "Time Left",
        [LanguageKey.ToBuy] = "Buy",
        [LanguageKey.TooLong] = "The name is too long.",
        [LanguageKey.TooShort] = "The name is too short.",
        [LanguageKey.TotalCost] = "Total Cost",
        [LanguageKey.TotalLabel] = "Total",
        [LanguageKey.TownReturned] = "Returned to Town",
        [LanguageKey.TurnInQuest] = "Turn In",
        [LanguageKey.TypeMixed] = "Type: Mixed",
        [LanguageKey.UnknownDisconnect] = "You have been disconnected.",
        [LanguageKey.UnknownLocation] = "Unknown",
        [LanguageKey.UseAutoBuff] = "Use auto buffs",
        [LanguageKey.UseAutoPotion] = "Use auto potions",
        [LanguageKey.UseConfigIP] = "Use these settings",
        [LanguageKey.UserLogout] = "You have logged out.",
        [LanguageKey.VSync] = "Vertical sync",
        [LanguageKey.WarGuildName] = "Guild Name",
        [LanguageKey.MagicDescFencing] = "Passive. Raises accuracy. <C={0}>Defence {1} - {2}</C>",
        [LanguageKey.MagicDescSlaying] = "Passive. Every few attacks deal extra damage.",
        [LanguageKey.MagicDescThrusting] = "Attacks the target and the enemy behind it.",
        [LanguageKey.MagicDescHalfMoon] = "Sweeps the enemies around you. <C={0}>{2}</C> <C={1}>+{3}</C>\n<C={4}>Targets {5}, reload {6}</C>",
        [LanguageKey.MagicDescShoulderDash] = "Charges forward, pushing enemies back.\n<C={0}>Chance {2}%</C>, <C={1}>reload {3}</C>",
        [LanguageKey.MagicDescTwinDrakeBlade] = "Strikes twice and may stun.\n<C={0}>Chance {2}%</C>, <C={1}>reload {3}</C>",
        [LanguageKey.MagicDescFlamingSword] = "Charges the next hit with fire.\n<C={0}>Skill level {1} of {2}</C>, <C={3}>level {4}</C>",
        [LanguageKey.MagicDescLionRoar] = "Roars to paralyse nearby enemies.\n<C={0}>Power {1} - {2}</C>",
        [LanguageKey.MagicDescCrossHalfMoon] = "Sweeps all around you twice.\n<C={0}>Level {1}</C>",
        [LanguageKey.MagicDescBladeAvalanche] = "Hurls blades at the enemies in front of you.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescDragonRise] = "Strikes the ground around you.\n<C={0}>Power +{1}</C>, <C={2}>level {3}</C>",
        [LanguageKey.MagicDescFlashDash] = "Dashes through enemies.\n<C={0}>Chance {2}</C>, <C={1}>reload {3}</C>",
        [LanguageKey.MagicDescNinjutsu] = "A swift series of strikes.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescHellFire] = "Breathes fire in a line.\n<C={0}>{1} -{2} to -{3}</C> <C={4}>for {5} seconds</C>",
        [LanguageKey.MagicDescTransparency] = "Makes you unseen by monsters.\n<C={0}>{1} +{2} to +{3}</C> <C={4}>for {5} seconds</C>",
        [LanguageKey.MagicDescTemptationOfFire] = "Tempts a monster to serve you.\n<C={0}>Power {1} - {2}</C>",
        [LanguageKey.MagicDescElectricShock] = "Shocks a monster, which may then serve you.\n<C={0}>Skill level {1} of {2}</C>, <C={3}>level {4}</C>",
        [LanguageKey.MagicDescRepulsion] = "Pushes away the enemies around you.\n<C={0}>Up to level {1}</C>",
        [LanguageKey.MagicDescFireBounce] = "A fire ball that bounces between enemies.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescFireWall] = "Sets the ground on fire.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescThunderStrike] = "Calls lightning on the target.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescFrostNova] = "Freezes the enemies around the target.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescAirBlast] = "A blast of wind that pushes the target back.\n<C={0}>Damage {1} - {2}</C>, <C={3}>{4} - {5} seconds</C>",
        [LanguageKey.MagicDescIceStorm] = "An ice storm over an area.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescLightningBall] = "A ball of lightning.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescChainLightning] = "Lightning that leaps between enemies.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescMagicShield] = "A shield that absorbs damage.\n<C={0}>Absorbs {1:0%}</C>, <C={2}>lasts {3} - {4}</C>",
        [LanguageKey.MagicDescLightningBallWizardry] = "A strong ball of lightning.\n<C={0}>Level {1}</C>",
        [LanguageKey.MagicDescExplodingTalisman] = "A talisman that explodes on the target.\n<C={0}>Damage {1} - {2}</C>, <C={3}>+{4:0%}</C>",
        [LanguageKey.MagicDescTeleport] = "Teleports you to a random spot.\n<C={0}>{1} - {2}</C>",
        [LanguageKey.MagicDescBlink] = "Jumps to the chosen spot.\n<C={0}>{1} - {2}</C>",
        [LanguageKey.MagicDescStormEscape] = "Escapes in a burst of lightning. Reload {0} seconds.",
        [LanguageKey.MagicDescMeditation] = "<C={0}>Power {1} - {2}</C>",
        [LanguageKey.MagicDescFireBang] = "Bursts into fire around the target.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescMPEater] = "Drains the target's mana.\n<C={0}>Drain {1} - {2}</C>",
        [LanguageKey.MagicDescHealing] = "Heals the target.\n<C={0}>Heals {1} - {2}</C>",
        [LanguageKey.MagicDescImmortalSkin] = "Hardens your skin. <C={0}>{2}</C> <C={1}>+{3}</C>",
        [LanguageKey.MagicDescMassHealing] = "Heals everyone in an area.\n<C={1}>Uses a healing gem</C>, <C={3}>heals {4}</C>, <C={5}>{6} - {7} seconds</C>",
        [LanguageKey.MagicDescHealingGem] = "Heals with the power of a gem.\n<C={0}>Heals {1} - {2}</C>",
        [LanguageKey.MagicDescFireFlower] = "Calls a flower of fire. Uses a talisman.",
        [LanguageKey.MagicDescGreaterHealing] = "Strongly heals the target.\n<C={0}>Heals {1} - {2}</C>",
        [LanguageKey.MagicDescResilience] = "Raises the defence of your allies.\n<C={0}>{1} - {2}</C>",
        [LanguageKey.MagicDescMassObliteration] = "Lowers the enemies' magic.\n<C={0}>{1} -{2}</C>, <C={3}>{4} / {5}</C>",
        [LanguageKey.MagicDescEnergyRepulsor] = "Pushes enemies away with energy.\n<C={0}>{1} -{2}</C>, <C={3}>{4} - {5}</C>",
        [LanguageKey.MagicDescSpellTrigger] = "Casts a spell when struck.\n<C={0}>Skill level {1} of {2}</C>, <C={3}>level {4}</C>",
        [LanguageKey.MagicDescFatalSword] = "A fatal blow.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescDelayedExplosion] = "Plants a charge that explodes later.\n<C={0}>Chance {1}%</C>",
        [LanguageKey.MagicDescProtectionField] = "Raises the defence of you and your allies.\n<C={0}>{1} - {2}</C>",
        [LanguageKey.MagicDescRage] = "Raises your attack.\n<C={0}>{1}</C>, <C={2}>{3}</C>, <C={4}>{5} +{6}</C>, <C={7}>{8} - {9} seconds</C>",
        [LanguageKey.MagicDescFrostCrunch] = "Freezes the target. Uses a talisman.",
        [LanguageKey.MagicDescMagicResistance] = "Raises magic resistance.\n<C={0}>Every {1} seconds</C>, <C={2}>+{3:0%}</C>",
        [LanguageKey.MagicDescPoisonField] = "Poisons an area. Uses a talisman.",
        [LanguageKey.MagicDescVampirism] = "Drains the target's health.\n<C={0}>{1}</C>, <C={2}>{3}</C>, <C={4}>{5} {6:0%}</C>, <C={7}>{8} - {9}</C>",
        [LanguageKey.MagicDescSoulFireball] = "A fire ball of the soul.\n<C={0}>Damage {1} - {2}</C>",
        [LanguageKey.MagicDescMagnetic] = "Pulls nearby enemies in.\n<C={0}>Range {1}</C>, <C={2}>{3} - {4}</C>",
        [LanguageKey.MagicDescShadowStep] = "<C={0}>Steps through the shadows behind the target.</C>",
        [LanguageKey.MagicDescSwiftBlade] = "A series of swift cuts. <C={0}>{1}% damage</C>",
        [LanguageKey.MagicDescVenomEdge] = "Coats your blade in venom. <C={0}>{1}% damage</C>",
        [LanguageKey.MagicDescConcealment] = "Hides you from sight.",
        [LanguageKey.MagicDescLastStand] = "Fights on when close to death. <C={0}>{1} seconds</C>",
        [LanguageKey.MagicDescSidestep] = "Steps aside from an attack.",
        [LanguageKey.MagicDescBackstab] = "Strikes the target from behind.",
        [LanguageKey.MagicDescSmokeBomb] = "Throws a smoke bomb.",
        [LanguageKey.MagicDescAmbush] = "Attacks from hiding.",
        [LanguageKey.MagicDescPhantomStrike] = "Strikes with a phantom.",
        [LanguageKey.MagicDescBloodPact] = "<C={0}>Trades health for power.</C>",
        [LanguageKey.MagicDescFrenzy] = "Attacks in a frenzy. <C={0}>{1}% damage</C>",
        [LanguageKey.MagicDescVanish] = "Vanishes from sight.",
        [LanguageKey.MagicDescDeathMark] = "Marks the target for death.",
        [LanguageKey.MagicDescSoulReaper] = "Reaps the souls of the fallen.",
    };
}
