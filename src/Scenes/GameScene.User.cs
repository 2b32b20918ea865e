using Game.Enums;
using Game.Scenes.Game;
using Shared.DbModels;
using Shared.Models;
using System.Windows.Forms;

namespace Game.Scenes;

/// <summary>What the scene knows of the user's side: allies, guild, worn sets and saved settings.</summary>
public partial class GameScene
{
    /// <summary>Whether a pet belongs to the user, a group member or a guild mate.</summary>
    public bool IsAllyPet(string owner)
    {
        if (string.Equals(owner, User.Name, StringComparison.OrdinalIgnoreCase)) return true;

        if (GroupWindow.Members.Items.Any(x => string.Equals(x.Name, owner, StringComparison.OrdinalIgnoreCase))) return true;

        return GuildWindow.Guild?.Members.Any(x => string.Equals(x.Name, owner, StringComparison.OrdinalIgnoreCase)) == true;
    }

    /// <summary>The user's guild name, empty when not in a guild.</summary>
    public string GetMyGuildName() => GuildWindow.Guild?.GuildName ?? User.GuildName ?? string.Empty;

    /// <summary>
    /// Whether every part of a set is worn: by the inspected character when the item is shown from
    /// the inspect grid, by the user otherwise.
    /// </summary>
    private bool HasSet(SetInfo set, ItemGridControl grid)
    {
        List<UserItem> equipment = (grid == InspectWindow.Grid ? InspectWindow.Grid : CharacterWindow.Grid).Items;

        return set.Parts.All(part => equipment.Any(x => x?.Info != null && (x.Info == part.Item || x.Info == part.Item2 || x.Info == part.Item3)));
    }

    /// <summary>Writes the settings (chat tabs included) and the key binds to disk.</summary>
    public void SaveCharacterSettings()
    {
        if (Program.SettingsService != null)
        {
            Program.SettingsService.SetSetting(nameof(GameSettings), Envir.Settings);
            Program.SettingsService.SaveSettings();
        }

        Envir.SaveKeyBinds();
    }

    /// <summary>
    /// Enter opens the chat line; with ShiftOneOpenChat, Shift+1 ('!') opens it for a shout. Keys
    /// typed into a text box are left to it.
    /// </summary>
    public override void OnKeyPress(KeyPressEventArgs e)
    {
        bool typing = Manager.ActiveTextBox != null;

        base.OnKeyPress(e);

        if (typing || e.Handled) return;

        switch (e.KeyChar)
        {
            case '\r':
                ChatTabControl.TextBox.SetFocus();
                e.Handled = true;
                break;
            case '!' when Envir.Settings.ShiftOneOpenChat:
                ChatTabControl.Mode = ChatMode.Shout;
                ChatTabControl.TextBox.SetFocus();
                e.Handled = true;
                break;
        }
    }
}
