/*
 * Defines the client's settings objects and the program entry point. ChatSettings holds one chat
 * tab's name and its per-category message switches. GameSettings gathers every client option and
 * implements three settings interfaces, so one instance can configure the graphics library, the
 * network layer and the database. Main decides whether this launch is a secondary window;
 * otherwise it claims a machine-wide named mutex and exits if another instance holds it. It then
 * passes the arguments to Run and releases the mutex once Run returns or throws. WriteCrashLog
 * appends exception text to a log beside the executable.
 */
using DXLibrary;
using Shared.Enums;
using Shared.FlatDatabase.Interfaces;
using Shared.Network.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Game;

/// <summary>
/// Each boolean switches one message category on or off for this tab. Formatting the object as a
/// string yields its Name.
/// </summary>
public class ChatSettings
{
    public override string ToString() => Name;

    public string Name { get; set; } = "Chat";

    public bool Notify { get; set; } = true;
    public bool Normal { get; set; } = true;
    public bool Whisper { get; set; } = true;
    public bool Map { get; set; } = true;
    public bool Global { get; set; } = true;
    public bool Group { get; set; } = true;
    public bool Guild { get; set; } = true;
    public bool ItemGain { get; set; } = true;
    public bool Experience { get; set; } = true;
    public bool System { get; set; } = true;
    public bool Hint { get; set; } = true;
    public bool Battle { get; set; } = true;

    public bool PreserveChat { get; set; } = true;
}

/// <summary>
/// Every property has a usable default, so a freshly constructed instance is complete without
/// loading anything.
/// </summary>
public class GameSettings : IDXSettings, INetworkSettings, IDbContextSettings
{
    /// <summary>
    /// These defaults are static and shared across instances. They are separate from the
    /// per-instance IPAddress and Port below.
    /// </summary>
    public static string DefaultIPAddress { get; set; } = "203.0.113.10";
    public static int DefaultPort { get; set; } = 7000;


    public ScreenMode ScreenMode { get; set; }
    public bool Resizable { get; set; } = true;
    public bool VSync { get; set; } = true;


    public int ScreenWidth { get; set; } = 1024;
    public int ScreenHeight { get; set; } = 768;

    public TimeSpan MemoryCacheDuration { get; set; } = TimeSpan.FromMinutes(10);

    public string DefaultFontName { get; set; } = "Tahoma";
    public float FontScale { get; set; } = 1;

    public bool ShowDebugLabel { get; set; }
    public bool ClipMouse { get; set; }
    public bool GlobalMute { get; set; }

    /// <summary>
    /// These are relative paths, so they resolve against the process's current working directory
    /// rather than the executable's folder. DatabasePath and DataPath share the same default.
    /// </summary>
    public string DatabasePath { get; set; } = ".\\Data\\";
    public string DataPath { get; set; } = ".\\Data\\";
    public string MapPath { get; set; } = ".\\Maps\\";
    public string AudioPath { get; set; } = ".\\Audio\\";
    public string LanguagePath { get; set; } = ".\\Languages\\";
    public string SecurityPath { get; set; } = ".\\Security.bin";

    public bool SoundInBackground { get; set; } = true;
    public int SystemVolume { get; set; } = 100;
    public int MusicVolume { get; set; } = 25;
    public int GameVolume { get; set; } = 50;
    public int SoundLayers { get; set; } = 3;
    public bool UseConfig { get; set; }

    public bool UseTextRenderer { get; set; } = true;

    public string IPAddress { get; set; } = "127.0.0.1";
    public int Port { get; set; } = 7000;
    public TimeSpan TimeOutDuration { get; set; } = TimeSpan.FromSeconds(10);

    public bool RememberDetails { get; set; } = true;
    public string EMailAddress { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty list, so callers can add entries without a null check.
    /// </summary>
    public List<ChatSettings> ChatSettings { get; set; } = [];

    public DateTime ChatLastModified { get; set; }

    public bool DrawEffects { get; set; } = true;
    public bool DrawHealthBars { get; set; } = true;
    public bool DrawDamageNumbers { get; set; } = true;
    public bool DrawPlayerNames { get; set; } = true;
    public bool DrawMonsterNames { get; set; } = true;
    public bool DrawNPCNames { get; set; } = true;
    public bool DrawItemNames { get; set; } = true;
    public bool ShowMagicBar { get; set; } = true;
    public bool ShowCraftableOnly { get; set; }

    public bool AutoSortInventory { get; set; } = false;

    public bool AutoSortStorage { get; set; } = false;

    public bool AutoSortGuildStorage { get; set; } = false;
    public bool ForcePerspective { get; set; }
    public string SelectedLanguage { get; set; } = "English";

    public bool ShiftOneOpenChat { get; set; } = false;

    public bool HealthDisplayMode { get; set; }

    public bool TargetDeadMonsters { get; set; }

    public bool ShowDurabilityPanel { get; set; }

    public bool ShowGoldExperienceChat { get; set; } = false;
}

internal static partial class Program
{
    public static Shared.Services.SettingsService SettingsService { get; private set; }

    [STAThread]
    static void Main(string[] args)
    {
        // When all three login arguments are present, the single-instance check is skipped
        // entirely, so any number of these secondary windows can run alongside the first.
        var newWindowFromCharacterSelect = HasNewWindowArgs(args);
        Mutex singleInstanceMutex = null;
        if (!newWindowFromCharacterSelect)
        {
            // The Global prefix makes the name visible across every session on the machine. When
            // createdNew is true, this thread owns the mutex from this point.
            singleInstanceMutex = new Mutex(initiallyOwned: true, name: @"Global\MarbleClient_SingleInstance", out var createdNew);
            if (!createdNew)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Poison is already running.\n\nClose the other Game window first (check the taskbar), or use New Window from character select.",
                    "Poison",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
                // Returning before the try block means the finally never calls ReleaseMutex on a
                // mutex this thread does not own.
                return;
            }
        }

        try
        {
            Run(args);
        }
        finally
        {
            // The null-conditional calls cover the secondary-window path, where no mutex was
            // created. The release runs on the same thread that acquired the mutex, before the
            // handle is disposed.
            singleInstanceMutex?.ReleaseMutex();
            singleInstanceMutex?.Dispose();
        }
    }

    /// <summary>
    /// Keys are matched case-insensitively and values are ignored. For example, "id=a", "Password="
    /// and "CHARACTER=c" return true. "password=a=b" splits into three parts, so it is skipped.
    /// </summary>
    static bool HasNewWindowArgs(string[] args)
    {
        var hasId = false;
        var hasPassword = false;
        var hasCharacter = false;
        foreach (var arg in args)
        {
            var parts = arg.Split('=');
            if (parts.Length != 2)
                continue;

            switch (parts[0].ToUpperInvariant())
            {
                case "ID":
                    hasId = true;
                    break;
                case "PASSWORD":
                    hasPassword = true;
                    break;
                case "CHARACTER":
                    hasCharacter = true;
                    break;
            }
        }

        return hasId && hasPassword && hasCharacter;
    }

    static void WriteCrashLog(Exception ex)
    {
        // A null exception writes nothing.
        if (ex == null)
            return;
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Game-crash.log");
            // Each entry gets a local timestamp and a trailing blank line. The file sits in the
            // executable's folder, not the working directory.
            File.AppendAllText(path, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch
        {
        }
    }
}
