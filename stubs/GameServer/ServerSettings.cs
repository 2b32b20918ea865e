// Stand-in game server: its settings (127.0.0.1, the port given, the data folder it writes).
using Shared.FlatDatabase.Interfaces;
using Shared.Network.Interfaces;

namespace GameServer;

public class ServerSettings : INetworkSettings, IDbContextSettings
{
    public string IPAddress => "127.0.0.1";
    public int Port { get; init; }
    public TimeSpan TimeOutDuration => TimeSpan.FromSeconds(30);
    public string DatabasePath { get; init; }
}
