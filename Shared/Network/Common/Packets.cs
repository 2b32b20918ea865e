using Shared.Enums;
using Shared.Network.Interfaces;

namespace Shared.Network.Common;

/// <summary>
/// The server's greeting; the client answers with the same packet carrying its device id.
/// </summary>
public class Connected : IPacket
{
    public string DeviceId { get; set; }
}

public class Disconnect : IPacket
{
    public DisconnectReason Reason { get; set; }
}

/// <summary>
/// Sent by the server with its clock; echoed by the client with its own.
/// </summary>
public class Ping : IPacket
{
    public DateTime Time { get; set; }
}
