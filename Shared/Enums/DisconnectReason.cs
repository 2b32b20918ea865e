/*
 * List the reasons a connection ends; NoActivity is 0.
 */
namespace Shared.Enums;

public enum DisconnectReason
{
    NoActivity,
    Banned,
    ServerShuttingDown,
    NewConnection,
    NotConnected,
    UserLogout,
}
