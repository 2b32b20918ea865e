namespace Shared.Network.Interfaces;

/// <summary>
/// A message sent over a <see cref="Connection"/>. Its public read/write properties are what
/// travels; see <see cref="PacketSerializer"/>.
/// </summary>
public interface IPacket
{
}
