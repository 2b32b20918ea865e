using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Game.Envir;
using Game.Scenes;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.FlatDatabase.Interfaces;
using Shared.Formats;
using Shared.Network;
using Shared.Network.Interfaces;
using Shared.Services;
using Xunit;

// The client's environment is process-wide (GEnvir.GlobalContext, SystemDataEncryption's key, the
// manager's input state), so test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests.Game;

/// <summary>
/// Starts the client's environment as Program.Run does (settings, time and log services, GEnvir
/// with its window) on a data folder the fixture writes: an encrypted SystemData.bin with one map,
/// one monster and the currency items, and that map's file.
/// </summary>
public sealed class StartClientFixture : IDisposable
{
    private sealed class DataSettings(string path) : IDbContextSettings
    {
        public string DatabasePath => path;
    }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "game-a-" + Guid.NewGuid().ToString("N"));
    public GameSettings Settings { get; }
    public GEnvir Envir { get; }
    public MapInfo Map { get; }
    public MonsterInfo Monster { get; }

    public StartClientFixture()
    {
        string data = Path.Combine(Folder, "Data");
        string maps = Path.Combine(Folder, "Maps");
        Directory.CreateDirectory(maps);

        SystemDataEncryption.CreateKey(data);
        DbContext db = new(new TimeService(), DbContextMode.LoadSave, new DataSettings(data), "UserData.bin");

        MapInfo map = db.CreateObject<MapInfo>();
        map.FileName = "field";
        map.MapName = "Test Field";

        MonsterInfo monster = db.CreateObject<MonsterInfo>();
        monster.MonsterName = "Boar";
        monster.Level = 3;

        foreach (ItemEffect effect in new[] { ItemEffect.Gold, ItemEffect.Fame, ItemEffect.Experience, ItemEffect.GuildGold, ItemEffect.GuildExperience, ItemEffect.GameGold })
        {
            ItemInfo item = db.CreateObject<ItemInfo>();
            item.ItemName = effect.ToString();
            item.Effect = effect;
        }

        db.Save();
        new MapFormat(40, 30).Save(Path.Combine(maps, "field.MMap"));

        Settings = new GameSettings
        {
            DatabasePath = data + Path.DirectorySeparatorChar,
            MapPath = maps + Path.DirectorySeparatorChar,
            IPAddress = "127.0.0.1",
        };

        Envir = new GEnvir(new TimeService(), new LogService(), Settings);
        Map = Envir.Context.GetItems<MapInfo>().Single();
        Monster = Envir.Context.GetItems<MonsterInfo>().Single();

        // The first frame sets the game clock.
        Envir.Process();
    }

    /// <summary>Runs the client's frame loop (and the server end, if any) until the condition holds.</summary>
    public void PumpUntil(Func<bool> condition, Connection server = null)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
            Envir.Process();
            server?.Process();
            Thread.Sleep(5);
        }
    }

    public void Dispose() => Reset();

    /// <summary>Drops the connection and the scene a test left behind.</summary>
    public void Reset()
    {
        Envir.Connection?.Client.Dispose();
        Envir.Connection = null;
        Envir.DXManager.Scene?.Dispose();
        Envir.DXManager.Scene = null;
    }
}

[CollectionDefinition("Client")]
public class ClientCollection : ICollectionFixture<StartClientFixture>
{
}

/// <summary>The server's end of a test connection: keeps what the client sends.</summary>
public class ServerEnd : Connection
{
    private sealed class NetworkSettings : INetworkSettings
    {
        public string IPAddress => "127.0.0.1";
        public int Port => 0;
        public TimeSpan TimeOutDuration => TimeSpan.FromSeconds(30);
    }

    public List<IPacket> Received { get; } = new();

    public ServerEnd(TcpClient client) : base(new TimeService(), new LogService(), new DiagnosticService(), new NetworkSettings(), client, GEnvir.GlobalContext)
    {
    }

    public override void ProcessPacket(IPacket p, bool handled)
    {
        Received.Add(p);
        base.ProcessPacket(p, handled);
    }

    /// <summary>A listener on 127.0.0.1 for the client to connect to; the port goes into the settings.</summary>
    public static TcpListener Listen(GameSettings settings)
    {
        TcpListener listener = new(IPAddress.Loopback, 0);
        listener.Start();
        settings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        return listener;
    }
}

/// <summary>A game scene on the client whose connection ends at a server end that the test scripts.</summary>
public abstract class ConnectedScene : IDisposable
{
    protected readonly StartClientFixture _client;
    protected readonly TcpListener _listener;
    protected readonly ServerEnd _server;
    protected readonly GameScene _scene;

    protected ConnectedScene(StartClientFixture client)
    {
        _client = client;
        client.Reset();
        _listener = ServerEnd.Listen(client.Settings);
        TcpClient socket = new("127.0.0.1", client.Settings.Port);
        _server = new ServerEnd(_listener.AcceptTcpClient());
        client.Envir.Connection = new GConnection(client.Envir, socket);

        _scene = new GameScene(client.Envir);
        client.Envir.DXManager.Scene = _scene;
    }

    public void Dispose()
    {
        _listener.Stop();
        _client.Reset();
        _server.Client.Dispose();
    }
}
