using System.IO;
using System.Net.Sockets;
using DXLibrary.Controls;
using Game.Envir;
using GameServer;
using Shared.FlatDatabase;

namespace Game.Tests.Game;

/// <summary>
/// The client joined to the stand-in server's world: the world keeps the fixture's key, the client
/// reads the world's data and maps as its own, and the world takes every link made to it.
/// </summary>
public abstract class StandInWorld : IDisposable
{
    protected readonly StartClientFixture _client;
    protected readonly GameWorld _world;
    private readonly TcpListener _listener;
    private readonly DbContext _fixtureContext = GEnvir.GlobalContext;
    private readonly string _fixtureMapPath;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "stand-in-" + Guid.NewGuid().ToString("N"));
    private readonly List<TcpClient> _sockets = new();

    protected StandInWorld(StartClientFixture client)
    {
        _client = client;
        client.Reset();

        Directory.CreateDirectory(Path.Combine(_folder, "Data"));
        File.Copy(Path.Combine(client.Settings.DatabasePath, SystemDataEncryption.KeyFileName), Path.Combine(_folder, "Data", SystemDataEncryption.KeyFileName));
        _world = GameWorld.Create(_folder, 0);
        GEnvir.GlobalContext = _world.Context;
        _fixtureMapPath = client.Settings.MapPath;
        client.Settings.MapPath = Path.Combine(_folder, "Maps") + Path.DirectorySeparatorChar;
        _listener = ServerEnd.Listen(client.Settings);
    }

    public virtual void Dispose()
    {
        _client.Reset();
        foreach (PlayerConnection connection in _world.Connections) connection.Client.Dispose();
        foreach (TcpClient socket in _sockets) socket.Dispose();
        _listener.Stop();
        GEnvir.GlobalContext = _fixtureContext;
        _client.Settings.MapPath = _fixtureMapPath;
        Directory.Delete(_folder, true);
    }

    /// <summary>A new link to the world: the client's socket and the server's connection.</summary>
    protected (TcpClient Socket, PlayerConnection Server) Accept()
    {
        TcpClient socket = new("127.0.0.1", _client.Settings.Port);
        _sockets.Add(socket);
        return (socket, Take(_listener.AcceptTcpClient()));
    }

    private PlayerConnection Take(TcpClient client)
    {
        PlayerConnection connection = new(_world, client, _world.Connections.Count + 1);
        _world.Connections.Add(connection);
        connection.Begin();
        return connection;
    }

    /// <summary>Runs the client's frames and the world until the condition holds.</summary>
    protected void Pump(Func<bool> condition) => _client.PumpUntil(() =>
    {
        while (_listener.Pending()) Take(_listener.AcceptTcpClient());
        _world.Process();
        return condition();
    });

    protected static T Find<T>(DXControl parent) where T : DXControl =>
        parent.Children.OfType<T>().Concat(parent.Children.Select(x => Find<T>(x))).FirstOrDefault(x => x != null);
}
