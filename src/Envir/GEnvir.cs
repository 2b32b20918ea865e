/*
 * Sets up and holds the game client's shared environment: settings, language text, key bindings,
 * image and sound libraries, the network connection and the database context. The constructor runs
 * in a fixed order: language and key binds, a screen size check, DXManager creation, library
 * loading, then the shared database load under a lock. It hands several of its own methods to
 * DXManager as callbacks, then builds map and route data on a background task. The static MapData,
 * Routes and GlobalContext are filled once and shared by every instance. Process drives the
 * connection and DXManager each frame, while GetLibrary, PlaySound and the label methods serve
 * lookups for the rest of the client.
 */
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Enums;
using Game.Models;
using Game.Models.Automation;
using Game.Scenes;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Formats;
using Shared.Models;
using Shared.Network.Common;
using Shared.Network.Interfaces;
using Shared.Services;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using static Shared.Globals;

namespace Game.Envir;

public class GEnvir
{
    public TimeService TimeService { get; }
    public TimeService ServerTimeService{ get; }
    public LogService LogService { get; }
    public DiagnosticService DiagnosticService { get; }

    public bool Initialized { get; set; }
    /// <summary>
    /// Lock object that lets only one instance create and load the static GlobalContext.
    /// </summary>
    public static readonly object Sync = new();

    /// <summary>
    /// Route data per map, keyed by the map's file name; static, so it is built once and reused by
    /// every instance. Access from Initialize is guarded by locking this dictionary.
    /// </summary>
    public static Dictionary<string, RouteMapData> MapData { get; set; } = new();
    /// <summary>
    /// For each movement, the follow-on movements that start on its destination map and yield a
    /// route; filled by Initialize under the MapData lock.
    /// </summary>
    public static Dictionary<MovementInfo, List<MovementRoute>> Routes { get; set; } = new();

    /// <summary>
    /// Set at the end of the route pass in Initialize, whether or not that pass built anything.
    /// </summary>
    public static bool RoutesInitialized { get; set; } = false;

    public string Password { get; set; } = string.Empty;
    public string LoginID { get; set; } = string.Empty;
    public bool IsAdmin { get; set; }
    public bool StartAutoPlay { get; set; }

    public MapInfo ExploreMapInfo { get; set; }

    public DXManager DXManager { get; set; }
    public GameSettings Settings { get; set; }

    public LightTexture LightTexture { get; set; }

    public Dictionary<DXImageFile, DXImageLibrary> ImageLibraries { get; set; } = new();
    public Dictionary<DXImageFile, Dictionary<int, DXImageLibrary>> ImageLibraryArrays { get; set; } = new();
    /// <summary>
    /// Assassin libraries split three ways: image file, then gender, then numeric index. GetLibrary
    /// checks this before ImageLibraryArrays.
    /// </summary>
    public Dictionary<DXImageFile, Dictionary<MirGender, Dictionary<int, DXImageLibrary>>> SinGenderLibraryArrays { get; set; } = new();

    public Dictionary<SoundFile, MirSound> SoundList { get; set; } = new();

    public bool IsConnected => Connection?.IsConnected ?? false;
    public GConnection Connection { get; set; }

    public List<SelectCharacterInfo> Characters { get; set; } = new();

    public PathFinder PathFinder { get; set; }

    public int ViewRange { get; set; }
    public int GroupMemberLimit { get; set; }

    public double MarketTax { get; set; }
    public TimeSpan MarketDuration { get; set; }

    public DateTime ServerTime { get; set; }

    public static DbContext GlobalContext { get; set; }
    /// <summary>
    /// Every instance reads the same static context, so data loaded by the first constructor is
    /// seen by all.
    /// </summary>
    public DbContext Context { get { return GlobalContext; } }

    public ItemInfo GoldItemInfo { get; set; }
    public ItemInfo FameItemInfo { get; set; }
    public ItemInfo ExperienceItemInfo { get; set; }

    public ItemInfo GuildGoldItemInfo { get; set; }
    public ItemInfo GuildExperienceItemInfo { get; set; }

    public ItemInfo GameGoldItemInfo { get; set; }

    public int GuildCreationCost { get; set; }
    public int GuildCreationLevel { get; set; }
    public int GuildMemberLimit { get; set; }
    public long GuildWarGoldCost { get; set; }
    public long GuildWarExperienceCost { get; set; }
    public int GuildNoticeLength { get; set; }


    public LanguageFile Language { get; set; } = new LanguageFile("English");
    public HashSet<DXControl> LanguageLabels { get; set; } = new HashSet<DXControl>();

    public int MaxCharacters { get; set; }

    public List<KeyBindInfo> KeyBinds { get; set; } = new List<KeyBindInfo>();

    public bool Launched { get; set; }

    public bool AllowAutoReturnTeleport { get; set; }

    public float ProtectionDropRate { get; set; }

    public float ProtectionExperienceRate { get; set; }

    public GEnvir(TimeService timeService, LogService logService, GameSettings gameSettings)
    {
        TimeService = timeService;
        LogService = logService;
        DiagnosticService = new DiagnosticService();
        ServerTimeService = new TimeService();
        Settings = gameSettings;

        LoadLanguage();
        LoadKeyBinds();

        // Each dimension is checked on its own: a width of 200 with a height of 600 becomes 1024
        // by 600. This must run before DXManager is built from these settings.
        if (Settings.ScreenWidth < 250) Settings.ScreenWidth = 1024;
        if (Settings.ScreenHeight < 250) Settings.ScreenHeight = 768;

        DXManager = new DXManager(Settings, UpdateTime, LogService.AddLog, LogService.AddException);

        // Libraries need DXManager to exist, and the interface library and button sound below need
        // the libraries loaded.
        LoadLibraries();

        DXManager.InterfaceLibrary = GetLibrary(DXImageFile.Interface);
        DXManager.DefaultButtonSound = GetSound(SoundFile.ButtonA, SoundType.System);

        lock (Sync)
        {
            // Only the first instance loads the database; later instances skip straight to the
            // item lookups below.
            if (GlobalContext == null)
            {
                string systemDataPath = Path.Combine(Settings.DatabasePath, "SystemData.bin");
                // The key is set up from the database folder before any of the checks below run.
                SystemDataEncryption.ConfigureFromDatabaseFolder(Settings.DatabasePath);

                // Three checks in turn throw if the data file is missing, if it is not encrypted,
                // or if no usable key was configured. Each throw stops construction with a message
                // for the user.
                if (!File.Exists(systemDataPath))
                {
                    throw new FileNotFoundException(
                        "SystemData.bin not found.",
                        systemDataPath);
                }

                if (!SystemDataEncryption.IsEncryptedFile(systemDataPath))
                {
                    throw new InvalidOperationException(
                        "SystemData.bin must be encrypted.\n\n" +
                        "Copy the encrypted SystemData.bin and SystemData.key from the server Database folder into your Data folder.\n" +
                        "(Use Encrypt SystemData on the server first.)");
                }

                if (!SystemDataEncryption.Enabled || string.IsNullOrWhiteSpace(SystemDataEncryption.Key))
                {
                    throw new InvalidOperationException(
                        "SystemData.key is missing.\n\n" +
                        "Copy SystemData.key from the server Database folder into your Data folder.");
                }

                GlobalContext = new DbContext(
                    TimeService,
                    DbContextMode.LoadOnly,
                    Settings,
                    "UserData.bin");

                GlobalContext.Load();
            }
        }
        // Each lookup takes the first item with the given effect, and the property stays null if
        // no item has it.
        GoldItemInfo = Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.Gold);
        FameItemInfo = Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.Fame);
        ExperienceItemInfo = Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.Experience);
        GuildGoldItemInfo = Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.GuildGold);
        GuildExperienceItemInfo = Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.GuildExperience);
        GameGoldItemInfo = Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.GameGold);

        // These delegates let DXManager's controls build item icons, translate text, register
        // labels and take screenshots through this instance.
        DXManager.CreateItemLabel = CreateItemLabel;
        DXManager.CreateItemIconLabel = CreateItemIconLabel;
        DXManager.GetEnumDescription = (e) => Language.GetEnumDescription(e);
        DXManager.GetText = GetText;
        DXManager.RegisterKey = RegisterKey;
        DXManager.CaptureScreenShot = CaptureScreenShot;

        // Map and route building runs on a thread pool task, so the constructor returns before
        // Initialized and RoutesInitialized are set.
        Task.Run(Initialize);
    }

    /// <summary>
    /// The client is disposed before the reference is cleared, and DXManager is disposed last.
    /// </summary>
    public void StopPlay()
    {
        Connection?.Client.Dispose();
        Connection = null;

        DXManager.Dispose();
    }

    public void LoadLanguage()
    {
        // English, or any name not in the known language list, gets the built-in English file and
        // no file is read.
        if (string.Compare(Settings.SelectedLanguage, "English", StringComparison.OrdinalIgnoreCase) == 0 || !Languages.Contains(Settings.SelectedLanguage, StringComparer.OrdinalIgnoreCase))
        {
            Language = new LanguageFile("English");
            return;
        }

        if (!Directory.Exists(Settings.LanguagePath))
            Directory.CreateDirectory(Settings.LanguagePath);

        // A missing translation file is not an error: the language object is still created and
        // simply has nothing loaded into it.
        string path = Path.Combine(Settings.LanguagePath, Settings.SelectedLanguage + ".txt");
        Language = new LanguageFile(Settings.SelectedLanguage);

        if (!File.Exists(path))
            return;

        using FileStream stream = File.OpenRead(path);
        using StreamReader reader = new StreamReader(stream);
        Language.Load(reader);
    }
    public void LoadKeyBinds()
    {
        // Key binds are kept in their own settings store named "KeyBinds", the same name
        // SaveKeyBinds writes to.
        SettingsService settingsService = new SettingsService(LogService, "KeyBinds");

        KeyBinds = settingsService.GetSetting<List<KeyBindInfo>>("KeyBinds", new());

        KeyBindAction[] actions = Enum.GetValues(typeof(KeyBindAction)).Cast<KeyBindAction>().ToArray();
        // Adds a default bind for every action that has none saved, so a newly added action gets
        // its default keys. None is skipped because it is not a real action.
        foreach (KeyBindAction action in actions)
        {
            if (action == KeyBindAction.None) continue;

            if (KeyBinds.Any(x => x.Action == action)) continue;

            KeyBindInfo bind = new KeyBindInfo { Action = action };

            bind.Reset();

            KeyBinds.Add(bind);
        }

        // Walks backwards so RemoveAt does not shift entries still to be checked. Saved binds
        // whose action is None or no longer in the enum are dropped.
        for (int i = KeyBinds.Count - 1; i >= 0; i--)
        {
            KeyBindInfo bind = KeyBinds[i];

            if (bind.Action == KeyBindAction.None)
                KeyBinds.RemoveAt(i);

            if (!actions.Contains(bind.Action))
                KeyBinds.RemoveAt(i);
        }
    }

    public void SaveKeyBinds()
    {
        SettingsService settingsService = new SettingsService(LogService, "KeyBinds");

        settingsService.SetSetting("KeyBinds", KeyBinds);

        settingsService.SaveSettings();
    }

    public void ResetAllKeys()
    {
        foreach (KeyBindInfo bind in KeyBinds)
        {
            bind.Reset();
        }
    }

    /// <summary>
    /// The item library is set even when no item matches the index, so an unknown index leaves the
    /// icon with the library but its previous image and hint.
    /// </summary>
    private void CreateItemLabel(DXImageControl icon, long index)
    {
        ItemInfo info;
        icon.Library = GetLibrary(DXImageFile.Item);
        info = Context.FindObject<ItemInfo>(index);
        if (info != null)
        {
            icon.Index = info.DefaultImage;
            // The hint uses the translated item name from the current language.
            icon.Hint = Language.GetName(info);
            icon.YPivot = 0.5F;
            icon.YPercent = 0.5F;
            icon.UseOffSet = false;
        }
    }

    private void CreateItemIconLabel(DXImageControl icon, int index)
    {
        icon.Library = GetLibrary(DXImageFile.Item);
        icon.Index = index;
        icon.YPivot = 0.5F;
        icon.YPercent = 0.5F;
        icon.UseOffSet = false;
    }

    public void UpdateTime(DXManager manager)
    {
        // Passed to DXManager as its time callback, it copies both clocks so game and server time
        // move forward together on each update.
        manager.GameTime = TimeService.CurrentTime;
        ServerTime = ServerTimeService.CurrentTime;
    }

    private void Initialize()
    {
        // A hardware ID file is created under the security path before maps are read.
        Security.CreateHardwareID(Settings.SecurityPath);

        lock (MapData)
        {
            // Maps are read only while the static dictionary is empty. A file name already seen or
            // a missing .MMap file is skipped, so maps without files on disk get no route data.
            if (MapData.Count == 0)
            {
                foreach (var map in Context.GetItems<MapInfo>())
                {
                    if (MapData.ContainsKey(map.FileName)) continue;

                    string path = Path.Combine(Settings.MapPath, map.FileName + ".MMap");

                    if (!File.Exists(path)) continue;

                    var mapFormat = new MapFormat(path);
                    mapFormat.Close();
                    MapData[map.FileName] = new RouteMapData(this, mapFormat);
                }
            }
        }

        LightTexture = new LightTexture(DXManager);

        // Set after the light texture but before the PathFinder and route passes, so a true value
        // does not mean routes are ready; RoutesInitialized marks that.
        Initialized = true;

        PathFinder = new PathFinder(this);

        lock (MapData)
        {
            // Pairs every movement that has a usable destination area with every movement whose
            // source map is that destination map and that has a usable destination too. With 100
            // movements, that is up to 100 × 100 = 10,000 route attempts.
            if (GEnvir.Routes.Count == 0)
            {
                foreach (MovementInfo route in Context.GetItems<MovementInfo>())
                {
                    if (route.DestinationArea?.Map == null || route.DestinationArea.Points == null || route.DestinationArea.Points.Length == 0)
                        continue;

                    List<MovementRoute> paths = new List<MovementRoute>();

                    foreach (MovementInfo route2 in Context.GetItems<MovementInfo>())
                    {
                        if (route2.SourceArea?.Map != route.DestinationArea.Map || route2.SourceArea.Points == null || route2.SourceArea.Points.Length == 0) continue;

                        if (route2.DestinationArea?.Map == null || route2.DestinationArea.Points == null || route2.DestinationArea.Points.Length == 0)
                            continue;

                        MovementRoute movementRoute = new MovementRoute(this, route, route2);

                        // Pairs for which MovementRoute finds no route are left out, so a movement
                        // may map to an empty list.
                        if (movementRoute.Route == null)
                            continue;

                        paths.Add(movementRoute);
                    }

                    Routes[route] = paths;
                }
            }

            RoutesInitialized = true;
        }
    }

    private void LoadLibraries()
    {
        // First pass: each library path that names a file is loaded as one library.
        foreach (KeyValuePair<DXImageFile, string> pair in Shared.Globals.LibraryPaths)
        {
            string path = Path.Combine(Settings.DataPath, pair.Value);
            if (!File.Exists(path))
                continue;

            ImageLibraries[pair.Key] = new DXImageLibrary(DXManager, EnsureMarbleDxl(path));
        }

        // Second pass: the same paths are tried as folders of numbered files. Sin_Weapon and
        // Sin_WeaponEffect are skipped here because LoadSinWeaponLibraries fills both from one
        // folder.
        foreach (KeyValuePair<DXImageFile, string> pair in Shared.Globals.LibraryPaths)
        {
            if (pair.Key is DXImageFile.Sin_Weapon or DXImageFile.Sin_WeaponEffect)
                continue;

            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Settings.DataPath, pair.Value));

            if (!directoryInfo.Exists)
                continue;

            // Hair, body and effect folders for Sin accept any numeric name such as 7.Dxl; every
            // other folder needs four-digit names such as 0007.Dxl.
            bool strictDigitFolder = pair.Key is not (
                DXImageFile.Sin_FemaleHair or DXImageFile.Sin_Hum or DXImageFile.Sin_FemaleEffect);
            Dictionary<int, DXImageLibrary> indexedLibraries =
                LoadIndexedLibraries(directoryInfo, strictDigitFolder);

            if (indexedLibraries.Count == 0)
                continue;

            ImageLibraryArrays[pair.Key] = indexedLibraries;
        }

        // Runs after the second pass, so any weapon folder found here sets the Sin_Weapon and
        // Sin_WeaponEffect entries.
        LoadSinWeaponLibraries(Path.Combine(Settings.DataPath, Globals.LibraryPaths[DXImageFile.Sin_Weapon]));
        LoadAssassinGenderLibraries();
    }

    private void LoadAssassinGenderLibraries()
    {
        // Each pair loads one gender folder for a file; folders that are missing or hold no
        // numbered files add nothing.
        LoadAssassinGenderFolder(DXImageFile.Sin_Hum, MirGender.Male, "Hum Assassin - Male");
        LoadAssassinGenderFolder(DXImageFile.Sin_Hum, MirGender.Female, "Hum Assassin - Female");
        LoadAssassinGenderFolder(DXImageFile.Sin_FemaleHair, MirGender.Male, "Hair Assassin - Male");
        LoadAssassinGenderFolder(DXImageFile.Sin_FemaleHair, MirGender.Female, "Hair Assassin - Female");
        LoadAssassinGenderFolder(DXImageFile.Sin_FemaleEffect, MirGender.Male, "Hum Effect Assassin - Male");
        LoadAssassinGenderFolder(DXImageFile.Sin_FemaleEffect, MirGender.Female, "Hum Effect Assassin - Female");
        LoadAssassinGenderFolder(DXImageFile.Sin_Weapon, MirGender.Male, "Weapon Assassin Left - Male");
        LoadAssassinGenderFolder(DXImageFile.Sin_Weapon, MirGender.Female, "Weapon Assassin Left - Female");
        LoadAssassinGenderFolder(DXImageFile.Sin_WeaponEffect, MirGender.Male, "Weapon Assassin Right - Male");
        LoadAssassinGenderFolder(DXImageFile.Sin_WeaponEffect, MirGender.Female, "Weapon Assassin Right - Female");
    }

    private void LoadAssassinGenderFolder(DXImageFile file, MirGender gender, string folderName)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Settings.DataPath, folderName));
        if (!directoryInfo.Exists)
            return;

        Dictionary<int, DXImageLibrary> indexedLibraries = LoadIndexedLibraries(directoryInfo, strictFourDigit: false);
        if (indexedLibraries.Count == 0)
            return;

        // The gender dictionary for a file is created the first time one of its folders loads.
        if (!SinGenderLibraryArrays.TryGetValue(file, out Dictionary<MirGender, Dictionary<int, DXImageLibrary>>? genderLibraries))
            SinGenderLibraryArrays[file] = genderLibraries = new Dictionary<MirGender, Dictionary<int, DXImageLibrary>>();

        genderLibraries[gender] = indexedLibraries;
    }

    /// <summary>
    /// Loads DXL files in <paramref name="directoryInfo"/> whose names are numbers (e.g. 0000.Dxl), keyed by that number.
    /// <para>
    /// <paramref name="strictFourDigit"/>: when true, only names written with at least four digits (e.g. 0000 – 0099) are accepted.
    /// </para>
    /// </summary>
    private Dictionary<int, DXImageLibrary> LoadIndexedLibraries(DirectoryInfo directoryInfo, bool strictFourDigit)
    {
        Dictionary<int, DXImageLibrary> indexedLibraries = new Dictionary<int, DXImageLibrary>();

        foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.Dxl"))
        {
            string indexName = Path.GetFileNameWithoutExtension(fileInfo.Name);
            // In strict mode a name must equal the index written with at least four digits: "0012"
            // passes, while "12", "+12" and "-1" are rejected. Without strict mode "12" and "0012"
            // both map to 12, and the file read later wins.
            if (!int.TryParse(indexName, out int index) || (strictFourDigit && index.ToString("0000") != indexName))
                continue;

            // Each file goes through the compatibility step before it is opened as a library.
            indexedLibraries[index] = new DXImageLibrary(DXManager, EnsureMarbleDxl(fileInfo.FullName));
        }

        return indexedLibraries;
    }

    private void LoadSinWeaponLibraries(string folderPath)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
        if (!directoryInfo.Exists)
            return;

        Dictionary<int, DXImageLibrary> leftLibraries = new Dictionary<int, DXImageLibrary>();
        Dictionary<int, DXImageLibrary> rightLibraries = new Dictionary<int, DXImageLibrary>();

        foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.Dxl"))
        {
            // Names must be a number and a side letter separated by spaces: "3 L" goes to index 3
            // of the left set and "3 R" to index 3 of the right set. Anything else is ignored.
            string[] parts = Path.GetFileNameWithoutExtension(fileInfo.Name)
                .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            if (parts.Length != 2 || !int.TryParse(parts[0], out int index))
                continue;

            if (parts[1].Equals("L", StringComparison.OrdinalIgnoreCase))
                leftLibraries[index] = new DXImageLibrary(DXManager, EnsureMarbleDxl(fileInfo.FullName));
            else if (parts[1].Equals("R", StringComparison.OrdinalIgnoreCase))
                rightLibraries[index] = new DXImageLibrary(DXManager, EnsureMarbleDxl(fileInfo.FullName));
        }

        // Left files become Sin_Weapon and right files Sin_WeaponEffect; an empty set leaves its
        // entry unset.
        if (leftLibraries.Count > 0)
            ImageLibraryArrays[DXImageFile.Sin_Weapon] = leftLibraries;

        if (rightLibraries.Count > 0)
            ImageLibraryArrays[DXImageFile.Sin_WeaponEffect] = rightLibraries;
    }

    private static string EnsureMarbleDxl(string path)
    {
        return DxlCompat.EnsureMarbleCompatible(path);
    }

    public DXImageLibrary GetLibrary(DXImageFile file)
    {
        return ImageLibraries.GetValueOrDefault(file);
    }

    /// <summary>
    /// Returns null for a negative index, or when neither table holds the file and index.
    /// </summary>
    public DXImageLibrary? GetLibrary(DXImageFile file, int index, MirGender gender = MirGender.None)
    {
        if (index < 0)
            return null;

        // A gender-specific library is used only if one exists for that exact file, gender and
        // index. For example, Sin_Hum index 3 for Female uses the female folder's 3.Dxl when
        // present, and otherwise falls back to the shared ImageLibraryArrays entry.
        if (gender != MirGender.None &&
            SinGenderLibraryArrays.TryGetValue(file, out var genderLibraries) &&
            genderLibraries.TryGetValue(gender, out var library) &&
            library.TryGetValue(index, out var genderLibrary))
        {
            return genderLibrary;
        }

        Dictionary<int, DXImageLibrary>? libraries = ImageLibraryArrays.GetValueOrDefault(file);
        if (libraries == null)
            return null;

        return libraries.GetValueOrDefault(index);
    }

    /// <summary>
    /// Returns null for a file with no known path. Otherwise it builds a new sound each call and
    /// stores it in SoundList, replacing any earlier entry for that file.
    /// </summary>
    public MirSound GetSound(SoundFile file, SoundType type)
    {
        string pathSegment;
        if (!Globals.SoundPaths.TryGetValue(file, out pathSegment)) return null;

        pathSegment = Path.Combine(Settings.AudioPath, pathSegment);

        MirSound sound = new MirSound(this, pathSegment, type);

        SoundList[file] = sound;

        return sound;
    }

    /// <summary>
    /// Plays the specified sound.
    /// </summary>
    /// <param name="file">Sound to play</param>
    public void PlaySound(SoundFile file, SoundType type)
    {
        // With global mute on, nothing is played or loaded.
        if (Settings.GlobalMute)
            return;

        // A sound is built the first time it is played and reused from SoundList after that.
        if (!SoundList.TryGetValue(file, out MirSound sound))
        {
            sound = GetSound(file, type);
            if (sound == null)
                return;
        }

        sound.Play();
    }

    /// <summary>
    /// Stops the specified sound.
    /// </summary>
    /// <param name="file">Sound to stop</param>
    public void StopSound(SoundFile file)
    {
        if (SoundList.TryGetValue(file, out MirSound sound))
            sound.Stop();
    }

    /// <summary>
    /// Stops all sounds.
    /// </summary>
    public void StopAllSounds()
    {
        foreach (MirSound sound in SoundList.Values)
            sound.Stop();
    }

    public void Process()
    {
        // Exceptions are logged rather than rethrown, so one failing frame does not end the
        // caller's loop. The connection is processed before DXManager in each call.
        try
        {
            Connection?.Process();
            DXManager.Process();
        }
        catch (Exception ex)
        {
            LogService.AddException(ex);
        }
    }

    public void CloseGame()
    {
        // The disconnect is sent before the window closes; with no connection only the window is
        // closed.
        Connection?.SendDisconnect(new Disconnect());

        if (DXManager.RenderControl is TargetForm targetForm)
        {
            targetForm.Close();
        }
    }

    public void Enqueue(IPacket packet)
    {
        Connection?.Enqueue(packet);
    }

    public void RegisterKey(DXControl control)
    {
        // A control whose key is not a positive LanguageKey is unregistered and loses the dispose
        // handler instead of being added.
        if (control.TranslationKey is not LanguageKey key || key <= 0)
        {
            control.OnDisposed -= OnDisposed;
            LanguageLabels.Remove(control);
            return;
        }

        LanguageLabels.Add(control);
        // The control's text is filled in at once. Removing the handler before adding it keeps a
        // control registered twice from getting two handlers.
        control.UpdateKeys();
        control.OnDisposed -= OnDisposed;
        control.OnDisposed += OnDisposed;
    }

    /// <summary>
    /// Drops a disposed control from the label set so UpdateLabels does not touch it.
    /// </summary>
    private void OnDisposed(object sender, EventArgs e)
    {
        if (sender is not DXControl control) return;

        LanguageLabels.Remove(control);
        control.OnDisposed -= OnDisposed;
    }

    /// <summary>
    /// Refreshes every registered control, so calling it after a new Language is loaded updates
    /// visible text.
    /// </summary>
    public void UpdateLabels()
    {
        foreach (DXControl control in LanguageLabels)
            control.UpdateKeys();
    }

    private string GetText(Enum e)
    {
        // Enums other than LanguageKey are shown by name, and null gives an empty string.
        if (e is not LanguageKey key) return e?.ToString() ?? string.Empty;

        return Language[key];
    }

    public void CaptureScreenShot()
    {
        if (DXManager.Scene == null) return;

        // Nothing is captured when no scene is active.
        Bitmap finalImage = DXManager.Graphics.GetScreenShot();

        using (Graphics g = Graphics.FromImage(finalImage))
        {
            string text = DXManager.Scene.GetScreenshotText();

            using Font fontShadow = new Font(Settings.DefaultFontName, 14, GraphicsUnit.Pixel);
            // Black copies drawn one pixel left, up, right and down of (4, 23), then white at (4,
            // 23), give the text a dark outline so it stays readable on any background.
            g.DrawString(text, fontShadow, Brushes.Black, 3, 23);
            g.DrawString(text, fontShadow, Brushes.Black, 4, 22);
            g.DrawString(text, fontShadow, Brushes.Black, 5, 23);
            g.DrawString(text, fontShadow, Brushes.Black, 4, 24);
            g.DrawString(text, fontShadow, Brushes.White, 4, 23);
            // Shots go to a Screenshots folder next to the executable, which is created on first
            // use.
            string folderPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "Screenshots");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            // The file number starts at the count of existing PNGs, so the first capture is "Image
            // 0.png"; the number is raised past any name already present, so no file is
            // overwritten.
            int images = Directory.GetFiles(folderPath, @"*.png").Length;
            while (File.Exists(Path.Combine(folderPath, $@"Image {images}.png")))
                images++;

            string imageName = $@"Image {images}.png";

            finalImage.Save(Path.Combine(folderPath, imageName), ImageFormat.Png);
            finalImage.Dispose();
        }
    }
}
