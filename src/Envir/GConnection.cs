/*
 * Connects the client's network connection to the game environment and the active scene. Each
 * incoming packet is offered to the current scene through a method found by reflection, and the
 * handlers here update shared state on the GEnvir object, such as settings, the character list and
 * server time. When the connection drops, the environment's connection reference and admin flag
 * are cleared. A game scene then gets a ten-second countdown that rebuilds a login scene set up to
 * log back in automatically. Other scenes show an error box that leads back to login, except the
 * login scene itself, which shows nothing.
 */
using System.Net.Sockets;
using System.Reflection;
using Game.Scenes;
using Game.Scenes.Game;
using DXLibrary.Controls;
using DXLibrary.Enums;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network.Common;
using Shared.Network.Game;
using Shared.Network.Interfaces;
using Shared.Network;
using Shared.Network.Server;
using Connection = Shared.Network.Connection;
using Disconnect = Shared.Network.Common.Disconnect;

namespace Game.Envir;

/// <summary>
/// Client-side connection bound to one GEnvir; the environment's current connection is compared
/// against this instance before disconnect handling changes any shared state.
/// </summary>
public class GConnection : Connection
{
    public GEnvir Envir { get; }

    public int Ping { get; set; }


    public GConnection(GEnvir envir, TcpClient client) : base(envir.TimeService, envir.LogService, envir.DiagnosticService, envir.Settings, client, envir.Context)
    {
        Envir = envir;
    }

    /// <summary>
    /// Cache shared by all connections, mapping a scene type to the packet type and the public
    /// one-parameter method that handles it. Both lookups run under a lock on this dictionary.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<Type, MethodInfo>> ClientPacketMethods = new();

    /// <summary>
    /// Looks for a public method on the current scene's type whose single parameter is exactly the
    /// packet's runtime type. It tells the base class whether one was found, then invokes it on the
    /// scene. Only matches are cached, so a packet type with no scene handler is rescanned every
    /// time. With no scene, method stays null and the packet goes only to the base class.
    /// </summary>
    public override void ProcessPacket(IPacket p, bool handled)
    {
        MethodInfo method = null;
        if (Envir.DXManager.Scene != null)
        {
            var type = Envir.DXManager.Scene.GetType();
            var packetType = p.GetType();
            Dictionary<Type, MethodInfo> methods;
            lock (ClientPacketMethods)
            {
                if (!ClientPacketMethods.TryGetValue(type, out methods)) 
                    methods = ClientPacketMethods[Envir.DXManager.Scene.GetType()] = new Dictionary<Type, MethodInfo>();
            }

            lock (ClientPacketMethods)
            {
                if (!methods.TryGetValue(packetType, out method))
                {
                    foreach (var m in type.GetMethods())
                    {
                        var parameters = m.GetParameters();
                        // The loop does not stop at a match, so if several methods qualify, the
                        // last one returned by GetMethods is the one cached.
                        if (parameters.Length == 1 && parameters[0].ParameterType == packetType)
                            method = methods[packetType] = m;
                    }
                }
            }
        }

        try
        {
            // The base call runs before the scene method, so base handling of the packet happens
            // first. An exception from either call is caught below, and the scene method is
            // skipped if the base call throws.
            base.ProcessPacket(p, method != null);
            method?.Invoke(Envir.DXManager.Scene, [p]);
        }
        catch (Exception ex)
        {
            Envir.LogService.AddLog($"Scene packet exception: {p.GetType().Name}");
            Envir.LogService.AddException(ex);
            TryWritePacketLog(p, ex);
        }
    }

    /// <summary>
    /// Appends a timestamped packet name and exception text to Game-packet.log in the application
    /// directory. Any I/O failure is swallowed so that logging cannot raise a second exception.
    /// </summary>
    private static void TryWritePacketLog(IPacket packet, Exception ex)
    {
        try
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Game-packet.log");
            File.AppendAllText(path, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {packet.GetType().Name}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}");
        }
        catch
        {
        }
    }


    /// <summary>
    /// The base disconnect always runs, but the shared state is cleaned up only if this connection
    /// is still the environment's current one. A stale connection, or one already cleared by
    /// Process(Disconnect), stops after the base call.
    /// </summary>
    protected override void Disconnect()
    {
        base.Disconnect();

        if (Envir.Connection != this)
            return;

        Envir.Connection = null;
        Envir.IsAdmin = false;


        if (Envir.DXManager.Scene is GameScene)
        {
            AutoReconnect();
            return;
        }

        if (Envir.DXManager.Scene is LoginScene)
            return;

        // Outside the game and login scenes, a box with no close button is shown; its OK button
        // disposes the current scene and replaces it with a new LoginScene.
        DXMessageBoxControl box = new DXMessageBoxControl(Envir.DXManager.Scene, LanguageKey.Error, LanguageKey.ServerDisconnected);
        box.CloseButton.IsVisible = false;
        box.OKAction = () =>
        {
            Envir.DXManager.Scene?.Dispose();
            Envir.DXManager.Scene = new LoginScene(Envir);
        };
    }

    /// <summary>
    /// Shows a countdown box driven by the box's ProcessAction, which is run repeatedly. Time is
    /// measured on DXManager.GameTime, with MaxTime fixed ten seconds after the call. Once that
    /// passes, a game scene is swapped for a login scene carrying the stored credentials.
    /// </summary>
    private void AutoReconnect()
    {
        TimeSpan duration = TimeSpan.FromSeconds(10);
        DateTime MaxTime = Envir.DXManager.GameTime.Add(duration);

        var box = new DXMessageBoxControl(Envir.DXManager.Scene, LanguageKey.Error, LanguageKey.AutoReconnect)
        {
            Message = { TranslationParameters = new object[] { duration.Seconds } }
        };

        box.ProcessAction = () =>
        {
            if (Envir.DXManager.GameTime > MaxTime)
            {
                // Clearing ProcessAction first makes the expiry branch run only once, even though
                // the box is disposed later.
                box.ProcessAction = null;
                if (Envir.DXManager.Scene is GameScene game)
                {
                    // Login ID, password and character name are copied into the new scene before
                    // the game scene is disposed, because game.User is read from the old scene.
                    var scene = new LoginScene(Envir)
                    {
                        AutoLoginId = Envir.LoginID,
                        AutoLoginPassword = Envir.Password,
                        AutoLoginCharacter = game.User.Name
                    };
                    // Auto-play state and exploration map are parked on the environment, so they
                    // outlive the disposed game scene.
                    Envir.StartAutoPlay = game.AutoPlay;
                    Envir.ExploreMapInfo = game.AutoMove.ExploreMapInfo;
                    try { box.Dispose(); } catch { }
                    Envir.DXManager.Scene?.Dispose();
                    Envir.DXManager.Scene = scene;
                }
                else
                {
                    try { box.Dispose(); } catch { }
                }
                return;
            }

            // The remaining time is recomputed on each call, and its Seconds component is shown,
            // so 9.7 seconds left displays as 9.
            duration = (MaxTime - Envir.DXManager.GameTime);
            box.Message.TranslationParameters = [duration.Seconds];
        };
    }



    /// <summary>
    /// Fills in the device identifier from Security.SecurityCode and sends the same packet object
    /// back.
    /// </summary>
    public void Process(Connected p)
    {
        p.DeviceId = Security.SecurityCode;
        Enqueue(p);
    }

    public void Process(VersionGood p)
    {
        Enqueue(new LanguageSelected {LanguageName = Envir.Language.Name});
    }

    /// <summary>
    /// Answers with the client's current server time, then resets the server clock's start from the
    /// received time and refreshes the environment's time.
    /// </summary>
    public void Process(Shared.Network.Common.Ping p)
    {
        Enqueue(new Shared.Network.Common.Ping {Time = Envir.ServerTime});

        Envir.ServerTimeService.SetStartTime(p.Time);
        Envir.UpdateTime(Envir.DXManager);
    }

    public void Process(PingResponse p)
    {
        Ping = p.Ping;
    }

    /// <summary>
    /// Copies server-wide settings into the environment. SystemSpeed sets the rate of both the
    /// local and the server time services, and the server clock is restarted from p.ServerTime
    /// before the time is refreshed.
    /// </summary>
    public void Process(SharedSettings p)
    {
        Envir.Settings.TimeOutDuration = p.TimeOutDuration;
        Envir.TimeService.GameRate = p.SystemSpeed;
        Envir.ServerTimeService.GameRate = p.SystemSpeed;
        Envir.ViewRange = p.ViewRange;
        Envir.GroupMemberLimit = p.GroupMemberLimit;
        Envir.MarketTax = p.MarketTax;
        Envir.MarketDuration = p.MarketDuration;
        Envir.ServerTimeService.SetStartTime(p.ServerTime);

        Envir.GuildCreationCost = p.GuildCreationCost;
        Envir.GuildCreationLevel = p.GuildCreationLevel;
        Envir.GuildMemberLimit = p.GuildMemberLimit;
        Envir.GuildNoticeLength = p.GuildNoticeLength;
        Envir.GuildWarGoldCost = p.GuildWarGoldCost;
        Envir.GuildWarExperienceCost = p.GuildWarExperienceCost;

        Envir.ProtectionExperienceRate = p.ProtectionExperienceRate;
        Envir.ProtectionDropRate = p.ProtectionDropRate;

        Envir.Launched = p.Launched;
        Envir.AllowAutoReturnTeleport = p.AllowAutoReturnTeleport;
        Envir.UpdateTime(Envir.DXManager);
    }

    /// <summary>
    /// Replaces the character list, with the most recent access first.
    /// </summary>
    public void Process(CharacterList p)
    {
        Envir.MaxCharacters = p.MaxCharacters;

        Envir.Characters.Clear();

        Envir.Characters.AddRange(p.Characters.OrderByDescending(x => x.LastAccess));


        // This comparison puts characters that are not online before online ones; within each
        // group, a later LastAccess comes first. Example: offline A (yesterday), offline B (today)
        // and online C sort as B, A, C.
        Envir.Characters.Sort((x1, x2) =>
        {
            if (!x1.IsOnline && x2.IsOnline)
                return -1;
            if (!x1.IsOnline || x2.IsOnline)
                return x2.LastAccess.CompareTo(x1.LastAccess);

            return 1;
        });
    }

    public void Process(CharacterSlotChanged p)
    {
        Envir.MaxCharacters = p.MaxCharacters;
    }

    /// <summary>
    /// Swaps the stored entry with the same Id for the received one and re-sorts with the same rule
    /// as Process(CharacterList). An Id not already in the list is ignored rather than added.
    /// </summary>
    public void Process(SelectUpdate p)
    {
        var info = Envir.Characters.FirstOrDefault(x => x.Id == p.Character.Id);

        if (info == null) return;

        Envir.Characters.Remove(info);
        Envir.Characters.Add(p.Character);

        Envir.Characters.Sort((x1, x2) =>
        {
            if (!x1.IsOnline && x2.IsOnline)
                return -1;
            if (!x1.IsOnline || x2.IsOnline)
                return x2.LastAccess.CompareTo(x1.LastAccess);

            return 1;
        });
    }

    /// <summary>
    /// Server-initiated disconnect. Unlike the override above, the error text depends on the reason
    /// sent by the server.
    /// </summary>
    public void Process(Disconnect p)
    {
        if (Envir.Connection != this)
            return;

        Envir.Connection = null;
        Envir.IsAdmin = false;
        

        // A game scene starts auto-reconnect and returns here, so the Disconnect() call at the end
        // is not reached on this path.
        if (Envir.DXManager.Scene is GameScene)
        {
            AutoReconnect();
            return;
        }

        LanguageKey lang = p.Reason switch
        {
            DisconnectReason.NoActivity => LanguageKey.InactivityDisconnected,
            DisconnectReason.Banned => LanguageKey.BannedDisconnected,
            DisconnectReason.ServerShuttingDown => LanguageKey.ServerShutDown,
            DisconnectReason.NewConnection => LanguageKey.NewConnection,
            DisconnectReason.NotConnected => LanguageKey.NotConnected,
            DisconnectReason.UserLogout => LanguageKey.UserLogout,
            _ => LanguageKey.UnknownDisconnect
        };

        DXMessageBoxControl box = new DXMessageBoxControl(Envir.DXManager.Scene, LanguageKey.Error, lang);
        box.CloseButton.IsVisible = false;
        box.OKAction = () =>
        {
            Envir.DXManager.Scene?.Dispose();
            Envir.DXManager.Scene = new LoginScene(Envir);
        };

        // Since Envir.Connection is already null here, the Disconnect override only runs the base
        // disconnect and returns, so no second message box appears.
        Disconnect();
    }

    /// <summary>
    /// Resets per-character client progress kept on the shared info records: quest progress,
    /// collection and collection-target completion, and monster hunting logs. The next character
    /// therefore starts from a blank state.
    /// </summary>
    public void Process(GameLogout p)
    {
        foreach (QuestInfo quest in Envir.Context.GetItems<QuestInfo>())
            quest.ClientQuest = null;
        
        foreach (CollectionInfo collection in Envir.Context.GetItems<CollectionInfo>())
            collection.Complete = false;

        foreach (CollectionTargetInfo target in Envir.Context.GetItems<CollectionTargetInfo>())
            target.Complete = false;

        foreach (MonsterInfo monster in Envir.Context.GetItems<MonsterInfo>())
            monster.ClientHuntingLog = null;
    }

}
