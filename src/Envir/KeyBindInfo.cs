/*
 * Defines the actions a key can be bound to, and for each action a record of two key combinations
 * that is tested against a key press and can be put back to its defaults. Reset works its defaults
 * out by arithmetic on the enum's order for the belt slot and spell key runs, and from a fixed
 * table for the other actions. IsMatch compares a press with both combinations, modifiers
 * included, so the same key with different modifiers can drive different actions. Set Action
 * before calling Reset, because Reset reads it to choose the defaults.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Game.Envir;

/// <summary>
/// What a key bind does. Q to F and Magic1 to Magic24 each stay one consecutive run: GameScene
/// reads the belt slot as Action - Q and the spell key as Action - Magic1. The description is the
/// name the key bind window lists.
/// </summary>
public enum KeyBindAction
{
    /// <summary>
    /// No case in Reset sets anything for None, so both of its combinations stay Keys.None and it
    /// can never match a real key press.
    /// </summary>
    None,

    [Description("Character")] Character,
    [Description("Inventory")] Inventory,
    [Description("Magic List")] Magic,
    [Description("Magic Bar")] MagicBar,
    [Description("Rankings")] Rankings,
    [Description("Game Shop")] GameShop,
    [Description("Belt")] Belt,
    [Description("Storage")] Storage,
    [Description("Options")] Options,
    [Description("Group")] Group,
    [Description("Guild")] Guild,
    [Description("Social")] Social,
    [Description("Mail")] Mail,
    [Description("Quests")] Myth,
    [Description("Quest Tracker")] Tracker,
    [Description("Mini Map")] MiniMap,
    [Description("Big Map")] BigMap,
    [Description("Market")] Market,
    [Description("Market Selling")] MarketSelling,
    [Description("Market Pre-Order")] PreOrder,
    [Description("Craft")] Craft,
    [Description("Collection")] CollectItem,
    [Description("Achievements")] Achievements,
    [Description("Hunting Log")] HuntingLog,
    [Description("Item Filter")] ItemFilter,
    [Description("Chat Filter")] Filter,
    [Description("Auto Hunt")] AutoHunt,
    [Description("Auto Settings")] AutoSettings,
    [Description("Auto Run")] RunAuto,
    [Description("Change Attack Mode")] AttackMode,
    [Description("Change Pet Mode")] PetMode,
    [Description("Pick Up")] Pickup,
    [Description("Group Invite")] Invite,
    [Description("Trade")] Trade,
    [Description("Log Out")] Logout,
    [Description("Exit Game")] Exit,

    /// <summary>
    /// Reset maps this run onto D1 to D9 by its position, so Q gets D1 and F gets D9. A member
    /// inserted inside the run moves every later default by one key.
    /// </summary>
    [Description("Belt Slot 1")] Q,
    [Description("Belt Slot 2")] W,
    [Description("Belt Slot 3")] E,
    [Description("Belt Slot 4")] R,
    [Description("Belt Slot 5")] T,
    [Description("Belt Slot 6")] A,
    [Description("Belt Slot 7")] S,
    [Description("Belt Slot 8")] D,
    [Description("Belt Slot 9")] F,

    /// <summary>
    /// Reset treats everything from Magic1 to Magic24 as a spell key. A member inserted between
    /// them would get an F-key default and shift the keys of all later spell keys.
    /// </summary>
    [Description("Spell Key 1")] Magic1,
    [Description("Spell Key 2")] Magic2,
    [Description("Spell Key 3")] Magic3,
    [Description("Spell Key 4")] Magic4,
    [Description("Spell Key 5")] Magic5,
    [Description("Spell Key 6")] Magic6,
    [Description("Spell Key 7")] Magic7,
    [Description("Spell Key 8")] Magic8,
    [Description("Spell Key 9")] Magic9,
    [Description("Spell Key 10")] Magic10,
    [Description("Spell Key 11")] Magic11,
    [Description("Spell Key 12")] Magic12,
    [Description("Spell Key 13")] Magic13,
    [Description("Spell Key 14")] Magic14,
    [Description("Spell Key 15")] Magic15,
    [Description("Spell Key 16")] Magic16,
    [Description("Spell Key 17")] Magic17,
    [Description("Spell Key 18")] Magic18,
    [Description("Spell Key 19")] Magic19,
    [Description("Spell Key 20")] Magic20,
    [Description("Spell Key 21")] Magic21,
    [Description("Spell Key 22")] Magic22,
    [Description("Spell Key 23")] Magic23,
    [Description("Spell Key 24")] Magic24,
}

/// <summary>
/// One action with two key combinations; either one triggers it. Saved as JSON through the
/// settings service, so every part is a plain settable property.
/// </summary>
public class KeyBindInfo
{
    /// <summary>
    /// Reset reads this value to choose the defaults.
    /// </summary>
    public KeyBindAction Action { get; set; }

    public bool Control1 { get; set; }
    public bool Alt1 { get; set; }
    public bool Shift1 { get; set; }
    public Keys Key1 { get; set; }

    public bool Control2 { get; set; }
    public bool Alt2 { get; set; }
    public bool Shift2 { get; set; }
    public Keys Key2 { get; set; }

    /// <summary>
    /// True when the key and the exact modifier state match either combination. An empty slot
    /// (Keys.None) never matches.
    /// </summary>
    public bool IsMatch(bool ctrl, bool alt, bool shift, Keys key)
    {
        // Without this check, a press with no key and no modifiers would match every empty Key2
        // slot left clear by Reset, because all of its modifier flags are false too.
        if (key == Keys.None) return false;

        // The modifiers must be equal, not merely present. With the defaults, plain F1 triggers
        // Spell Key 1 but Ctrl+F1 triggers only Spell Key 13.
        return (Key1 == key && Control1 == ctrl && Alt1 == alt && Shift1 == shift) ||
               (Key2 == key && Control2 == ctrl && Alt2 == alt && Shift2 == shift);
    }

    /// <summary>
    /// Puts both combinations back to the defaults of Action. Spell keys 1 to 12 are F1 to F12 and
    /// 13 to 24 the same keys with Ctrl, as the magic bar shows them; belt slots are the digit keys;
    /// windows open with Alt and a letter, so plain letters stay free for typing.
    /// </summary>
    public void Reset()
    {
        // Clearing everything first stops an earlier custom binding from surviving the reset. This
        // matters most for Key2, which nearly every default leaves empty.
        Control1 = Alt1 = Shift1 = Control2 = Alt2 = Shift2 = false;
        Key1 = Key2 = Keys.None;

        if (Action >= KeyBindAction.Magic1 && Action <= KeyBindAction.Magic24)
        {
            // For example, Magic14 gives index 13, so Key1 is F1 + 1 = F2 with Ctrl. Magic12 gives
            // index 11, which is F12 without Ctrl.
            int index = Action - KeyBindAction.Magic1;
            // In Windows Forms, the values of Keys.F1 to Keys.F12 are consecutive, so adding an
            // offset of 0 to 11 gives the matching function key.
            Key1 = Keys.F1 + index % 12;
            Control1 = index >= 12;
            return;
        }

        if (Action >= KeyBindAction.Q && Action <= KeyBindAction.F)
        {
            // Keys.D1 to Keys.D9 are consecutive values, so W (offset 1) gets D2 and F (offset 8)
            // gets D9.
            Key1 = Keys.D1 + (Action - KeyBindAction.Q);
            return;
        }

        // An action missing from this switch keeps both combinations empty, and so can never
        // match.
        switch (Action)
        {
            case KeyBindAction.Character: Alt1 = true; Key1 = Keys.C; break;
            case KeyBindAction.Inventory: Alt1 = true; Key1 = Keys.I; break;
            case KeyBindAction.Magic: Alt1 = true; Key1 = Keys.S; break;
            case KeyBindAction.MagicBar: Alt1 = true; Key1 = Keys.K; break;
            case KeyBindAction.Rankings: Alt1 = true; Key1 = Keys.R; break;
            case KeyBindAction.GameShop: Alt1 = true; Key1 = Keys.Y; break;
            case KeyBindAction.Belt: Alt1 = true; Key1 = Keys.Q; break;
            case KeyBindAction.Storage: Alt1 = true; Key1 = Keys.O; break;
            case KeyBindAction.Options: Alt1 = true; Key1 = Keys.X; break;
            case KeyBindAction.Group: Alt1 = true; Key1 = Keys.P; break;
            case KeyBindAction.Guild: Alt1 = true; Key1 = Keys.G; break;
            case KeyBindAction.Social: Alt1 = true; Key1 = Keys.F; break;
            case KeyBindAction.Mail: Alt1 = true; Key1 = Keys.W; break;
            case KeyBindAction.Myth: Alt1 = true; Key1 = Keys.J; break;
            case KeyBindAction.Tracker: Alt1 = true; Key1 = Keys.T; break;
            case KeyBindAction.MiniMap: Alt1 = true; Key1 = Keys.V; break;
            // BigMap is the only default that has a second combination: plain Tab, with no
            // modifiers.
            case KeyBindAction.BigMap: Alt1 = true; Key1 = Keys.B; Key2 = Keys.Tab; break;
            case KeyBindAction.Market: Alt1 = true; Key1 = Keys.M; break;
            // Market, MarketSelling and PreOrder all use M and differ only in their modifiers. The
            // exact modifier test in IsMatch keeps them apart.
            case KeyBindAction.MarketSelling: Alt1 = true; Shift1 = true; Key1 = Keys.M; break;
            case KeyBindAction.PreOrder: Control1 = true; Alt1 = true; Key1 = Keys.M; break;
            case KeyBindAction.Craft: Alt1 = true; Key1 = Keys.N; break;
            case KeyBindAction.CollectItem: Alt1 = true; Key1 = Keys.L; break;
            case KeyBindAction.Achievements: Alt1 = true; Key1 = Keys.U; break;
            case KeyBindAction.HuntingLog: Alt1 = true; Key1 = Keys.H; break;
            case KeyBindAction.ItemFilter: Alt1 = true; Key1 = Keys.D; break;
            case KeyBindAction.Filter: Alt1 = true; Key1 = Keys.E; break;
            case KeyBindAction.AutoHunt: Alt1 = true; Key1 = Keys.Z; break;
            case KeyBindAction.AutoSettings: Control1 = true; Alt1 = true; Key1 = Keys.Z; break;
            // Plain D0, next to the D1 to D9 defaults of the belt slots.
            case KeyBindAction.RunAuto: Key1 = Keys.D0; break;
            case KeyBindAction.AttackMode: Control1 = true; Key1 = Keys.H; break;
            case KeyBindAction.PetMode: Control1 = true; Key1 = Keys.A; break;
            case KeyBindAction.Pickup: Key1 = Keys.Oemtilde; break;
            case KeyBindAction.Invite: Alt1 = true; Key1 = Keys.A; break;
            case KeyBindAction.Trade: Alt1 = true; Key1 = Keys.Oemplus; break;
            case KeyBindAction.Logout: Alt1 = true; Key1 = Keys.End; break;
            // Exit differs from Logout only by Shift, so pressing Alt+End logs out without
            // exiting.
            case KeyBindAction.Exit: Alt1 = true; Shift1 = true; Key1 = Keys.End; break;
        }
    }
}
