namespace Shared.Network.Interfaces;

public interface INetworkSettings
{
    string IPAddress { get; }
    int Port { get; }

    /// <summary>
    /// A connection that receives nothing for this long is closed.
    /// </summary>
    TimeSpan TimeOutDuration { get; }
}
