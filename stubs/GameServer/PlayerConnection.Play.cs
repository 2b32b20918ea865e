// Stand-in game server: the automated-play settings the client keeps on the server (a skill's auto use, the item filter).
using Shared.Models;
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

    /// <summary>Keeps the item filter's pick-up rule and auto-sell for an item kind.</summary>
    public void Process(ItemFilter p)
    {
        if (Player == null) return;

        Player.Character.Filters.RemoveAll(x => x.Item == p.Item);
        Player.Character.Filters.Add(new DropFilter { Item = p.Item, Rule = p.Rule, AutoSell = p.AutoSell });
    }
}
