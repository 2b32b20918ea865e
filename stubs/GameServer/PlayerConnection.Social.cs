// Stand-in game server: friends, the block list and groups.
namespace GameServer;

public partial class PlayerConnection
{
    /// <summary>Called once the player stands on its map (end of Process(StartGame)): sends its social, group, guild and mail state.</summary>
    partial void EnterGame();

    /// <summary>Called while Player is still set, before it leaves the game (logout or disconnect): tells friends, group and guild.</summary>
    partial void LeaveGame();
}
