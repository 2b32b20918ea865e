// Stand-in game server: the automated-play settings the client keeps on the server (a skill's auto use).
using Shared.Network.Game;

namespace GameServer;

public partial class PlayerConnection
{
    /// <summary>Keeps whether the client's automation may use a skill by itself.</summary>
    public void Process(MagicAutoToggle p)
    {
        if (Player == null) return;

        var magic = Player.Character.Magics.FirstOrDefault(x => x.Info.Type == p.MagicType);
        if (magic != null) magic.AutoUse = p.AutoUse;
    }
}
