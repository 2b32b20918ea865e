// Stand-in game server: the requests about items, the NPC's shop and trading between players.
using System.Drawing;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

public partial class PlayerConnection
{
    /// <summary>The grids a request may move items between; the rest the stand-in doesn't keep.</summary>
    private static readonly GridType[] MovableGrids = [GridType.Inventory, GridType.Belt, GridType.Storage, GridType.Equipment, GridType.GuildStorage];

    private NPCObject _npc;
    private Trade _trade;

    /// <summary>Changes the character's gold and tells the client, with the guild's tax taken from a gain.</summary>
    private void ChangeGold(long amount, long tax = 0)
    {
        Player.Character.Gold += amount;
        Send(new GainGold { Amount = amount, Tax = tax });
    }

    /// <summary>Gives the character experience (what the guild's tax left) and tells the client, with the new stats when a level is gained.</summary>
    public void GiveExperience(long amount, long tax)
    {
        if (Player.Character.GainExperience(amount)) Send(new StatsUpdate { Stats = Player.Character.GetStats() });
        Send(new GainExperience { Amount = amount, Tax = tax });
    }

    /// <summary>Adds an item to the inventory, stacking onto a stack of the same kind with room.</summary>
    private void GiveItem(UserItem item, bool gained)
    {
        List<UserItem> inventory = Player.Character.Items.Where(x => x.Grid == GridType.Inventory).ToList();
        UserItem stack = inventory.FirstOrDefault(x => x.Info == item.Info && x.Amount + item.Amount <= item.Info.StackSize && x.IsMatch(item, false));

        if (stack != null)
        {
            stack.Amount += item.Amount;
            Send(new ItemAmountChanged { Grid = GridType.Inventory, Id = stack.Id, Amount = stack.Amount });
            return;
        }

        item.Grid = GridType.Inventory;
        item.Slot = Functions.GetFreeSlot(inventory);
        Player.Character.Items.Add(item);
        Send(new ItemGained { Item = item, Gained = gained });
    }

    /// <summary>Where a grid's items are kept: the guild's storage (null out of a guild) or the character's own items.</summary>
    private List<UserItem> ItemsIn(GridType grid) => grid == GridType.GuildStorage ? GuildOf(Player.Character)?.Storage : Player.Character.Items;

    /// <summary>Tells the user of a change to its grid; a change to the guild storage, every member in the game.</summary>
    private void SendGrid(GridType grid, Shared.Network.Interfaces.IPacket packet)
    {
        if (grid == GridType.GuildStorage) SendGuild(GuildOf(Player.Character), packet);
        else Send(packet);
    }

    /// <summary>Takes amount off an item; the client drops a stack that reaches 0.</summary>
    private void TakeItem(UserItem item, int amount)
    {
        item.Amount -= amount;
        if (item.Amount <= 0) ItemsIn(item.Grid).Remove(item);
        SendGrid(item.Grid, new ItemAmountChanged { Grid = item.Grid, Id = item.Id, Amount = Math.Max(0, item.Amount) });
    }

    /// <summary>Takes amount off a stack into a new stack on a slot of a grid.</summary>
    private void SplitItem(UserItem item, int amount, GridType grid, int slot)
    {
        UserItem part = new(item) { Id = _world.NextItemId(), Amount = amount, Grid = grid, Slot = slot };
        TakeItem(item, amount);
        ItemsIn(grid).Add(part);
        SendGrid(grid, new ItemGained { Item = part, Gained = false });
    }

    #region Items

    /// <summary>Drinks a potion: its HP and MP stats heal, up to the maximum.</summary>
    public void Process(ItemUse p)
    {
        if (Player == null) return;

        UserItem item = Player.Character.FindItem(p.Grid, p.Id);
        if (item == null || Player.Dead || item.Info.Type != ItemType.Potion) return;

        Stats potion = item.Info.GetStats(Player.Character.Class, Player.Character.Level);
        Stats stats = Player.Character.GetStats();
        TakeItem(item, 1);

        int health = Math.Min(potion[StatType.HP], stats[StatType.HP] - Player.Health);
        if (health > 0)
        {
            Player.Health += health;
            _world.Broadcast(Player.Map, new HealthChanged { ObjectId = Player.ObjectId, Change = health });
        }

        int mana = Math.Min(potion[StatType.MP], stats[StatType.MP] - Player.Mana);
        if (mana > 0)
        {
            Player.Mana += mana;
            Send(new ManaChanged { Change = mana });
        }
    }

    /// <summary>Puts (part of) an inventory stack on the ground under the user.</summary>
    public void Process(ItemDrop p)
    {
        if (Player == null) return;

        UserItem item = Player.Character.FindItem(GridType.Inventory, p.Id);
        if (item == null || p.Amount <= 0 || p.Amount > item.Amount || item.IsLocked) return;

        UserItem dropped = new(item) { Id = p.Amount == item.Amount ? item.Id : _world.NextItemId(), Amount = (int)p.Amount, Grid = GridType.None };
        TakeItem(item, (int)p.Amount);
        _world.DropItem(dropped, Player.Map, Player.Location);
    }

    /// <summary>
    /// Moves an item to a slot of the inventory, belt, storage, equipment or guild storage (swapping
    /// with what is there; any member puts in, the storage ranks take out), offers it in the open
    /// trade, or, let go over the map (no grid), drops it there.
    /// </summary>
    public void Process(ItemMove p)
    {
        if (Player == null) return;

        List<UserItem> from = ItemsIn(p.GridFrom), to = ItemsIn(p.GridTo);
        UserItem item = from?.FirstOrDefault(x => x.Grid == p.GridFrom && x.Id == p.ItemId);
        if (item == null || item.IsLocked || (p.GridFrom == GridType.GuildStorage && (p.GridTo == GridType.TradeYour || !StorageRanks.Contains(Membership(GuildOf(Player.Character)).Rank)))) return;

        // An inventory item let go over the map falls under the user.
        if (p.GridTo == GridType.None && p.GridFrom == GridType.Inventory)
        {
            Process(new ItemDrop { Id = item.Id, Amount = item.Amount });
            return;
        }

        if (p.GridTo == GridType.TradeYour)
        {
            OfferItem(item, (int)Math.Min(p.Amount, item.Amount));
            return;
        }

        if (!MovableGrids.Contains(p.GridFrom) || !MovableGrids.Contains(p.GridTo) || to == null || p.SlotTo < 0) return;
        // An item is worn only on the slot of its kind (a ring on RingL or RingR).
        if (p.GridTo == GridType.Equipment && !((EquipmentSlot)p.SlotTo).ToString().StartsWith(item.Info.Type.ToString())) return;

        UserItem occupant = to.FirstOrDefault(x => x.Grid == p.GridTo && x.Slot == p.SlotTo && x != item);

        if (p.GridFrom == p.GridTo)
        {
            if (occupant != null)
            {
                occupant.Slot = item.Slot;
                SendGrid(p.GridTo, new ItemSlotChanged { Grid = occupant.Grid, Id = occupant.Id, Slot = occupant.Slot });
            }

            item.Slot = p.SlotTo;
            SendGrid(p.GridTo, new ItemSlotChanged { Grid = item.Grid, Id = item.Id, Slot = item.Slot });
            return;
        }

        // Across grids the amount asked goes onto a matching stack up to its size, or onto a free
        // slot; a whole item put on a worn one sends that back where the item was.
        int amount = (int)Math.Min(p.Amount, item.Amount);
        if (amount <= 0) return;

        if (occupant != null && occupant.IsMatch(item, false) && occupant.Amount < item.Info.StackSize)
        {
            amount = Math.Min(amount, item.Info.StackSize - occupant.Amount);
            occupant.Amount += amount;
            SendGrid(occupant.Grid, new ItemAmountChanged { Grid = occupant.Grid, Id = occupant.Id, Amount = occupant.Amount });
            TakeItem(item, amount);
            return;
        }

        if (occupant != null && (p.GridTo != GridType.Equipment || amount < item.Amount)) return;

        if (amount < item.Amount)
        {
            SplitItem(item, amount, p.GridTo, p.SlotTo);
            return;
        }

        from.Remove(item);
        SendGrid(p.GridFrom, new ItemAmountChanged { Grid = item.Grid, Id = item.Id, Amount = 0 });
        if (occupant != null)
        {
            to.Remove(occupant);
            SendGrid(p.GridTo, new ItemAmountChanged { Grid = occupant.Grid, Id = occupant.Id, Amount = 0 });
            (occupant.Grid, occupant.Slot) = (item.Grid, item.Slot);
            from.Add(occupant);
            SendGrid(p.GridFrom, new ItemGained { Item = occupant, Gained = false });
        }
        item.Grid = p.GridTo;
        item.Slot = p.SlotTo;
        to.Add(item);
        SendGrid(p.GridTo, new ItemGained { Item = item, Gained = false });
        if (p.GridFrom == GridType.Equipment || p.GridTo == GridType.Equipment) Send(new StatsUpdate { Stats = Player.Character.GetStats() });
    }

    /// <summary>Splits amount off a stack onto the first free slot of its grid.</summary>
    public void Process(ItemSplit p)
    {
        if (Player == null) return;

        UserItem item = Player.Character.FindItem(p.Grid, p.ItemId);
        if (item == null || item.IsLocked || !MovableGrids.Contains(p.Grid) || p.Amount <= 0 || p.Amount >= item.Amount) return;

        SplitItem(item, (int)p.Amount, item.Grid, Functions.GetFreeSlot(Player.Character.Items.Where(x => x.Grid == item.Grid)));
    }

    /// <summary>Locks or unlocks an item; a locked item is not moved, split, dropped or sold.</summary>
    public void Process(ItemLock p)
    {
        UserItem item = Player?.Character.FindItem(p.Grid, p.Id);
        if (item == null) return;

        item.IsLocked = p.Lock;
        Send(new ItemLock { Grid = item.Grid, Id = item.Id, Lock = item.IsLocked });
    }

    #endregion

    #region NPC

    private NPCResponse NPCPage(string say) => new()
    {
        Info = _npc?.Respawn,
        Say = say,
    };

    /// <summary>Talks to an NPC standing near on the user's map.</summary>
    public void Process(NPCOpen p)
    {
        if (Player == null) return;

        _npc = _world.FindObject(p.Id) as NPCObject;
        if (_npc == null || _npc.Map != Player.Map || !_npc.Location.InRange(Player.Location, 10) || Player.Dead)
        {
            _npc = null;
            Send(new NPCResponse { Say = string.Empty });
            return;
        }

        Send(NPCPage("Welcome, $USERNAME. What can $NPCNAME do for you?\n\n<B=1>Buy</B>\n<B=2>Sell</B>\n" +
                     (_npc.Respawn.NPC.Flag == NPCFlag.Repair ? "<B=3>Repair</B>\n" : string.Empty) + "<B=0>Goodbye</B>"));
    }

    /// <summary>1 shows the goods, 2 takes items to sell, 3 repairs, 0 ends the talk.</summary>
    public void Process(NPCButton p)
    {
        if (Player == null || _npc == null) return;

        switch (p.Button)
        {
            case 1:
                NPCResponse goods = NPCPage("Have a look at my goods.\n\n<B=0>Goodbye</B>");
                goods.Sales = _npc.Respawn.NPC.Sales.Select(x => new ClientSale { Info = x, AutoBuyAmount = Player.Character.AutoBuyAmounts.GetValueOrDefault(x) }).ToList();
                Send(goods);
                break;
            case 2:
                NPCResponse sell = NPCPage("Show me what you want to sell.\n\n<B=0>Goodbye</B>");
                sell.CanSellItems = true;
                Send(sell);
                break;
            case 3 when _npc.Respawn.NPC.Flag == NPCFlag.Repair:
                NPCResponse repair = NPCPage("What needs mending?\n\n<B=0>Goodbye</B>");
                repair.CanRepairItems = true;
                Send(repair);
                break;
            default:
                _npc = null;
                Send(new NPCResponse { Say = string.Empty });
                break;
        }
    }

    public void Process(NPCClose p) => _npc = null;

    /// <summary>Buys amount of one of the open NPC's goods, if the user has the gold.</summary>
    public void Process(NPCBuyItem p)
    {
        if (Player == null || _npc == null) return;

        NPCGoodInfo good = _npc.Respawn.NPC.Sales.FirstOrDefault(x => x.Index == p.Id);
        if (good == null || p.Amount <= 0 || p.Amount > good.Item.StackSize) return;

        long cost = good.Price * p.Amount;
        if (cost > Player.Character.Gold) return;

        ChangeGold(-cost);
        GiveItem(new UserItem(good) { Id = _world.NextItemId(), Amount = (int)p.Amount }, true);
    }

    /// <summary>Keeps how many of one of the open NPC's auto-buy goods the character tops its bag up to.</summary>
    public void Process(NPCAutoBuySetAmount p)
    {
        NPCGoodInfo good = _npc?.Respawn.NPC.Sales.FirstOrDefault(x => x.Index == p.Id && x.CanAutoBuy);
        if (Player == null || good == null || p.Amount < 0) return;

        Player.Character.AutoBuyAmounts[good] = (int)p.Amount;
        Send(new ClientSaleUpdate { Sale = new ClientSale { Info = good, AutoBuyAmount = (int)p.Amount } });
    }

    /// <summary>Buys each row of the auto-buy list as a purchase of its own, then takes the next order.</summary>
    public void Process(NPCAutoBuyItems p)
    {
        foreach (ItemAmount row in p.BuyList)
            Process(new NPCBuyItem { Id = (int)row.Id, Amount = row.Amount });
        Send(new NPCAutoBuyItems());
    }

    /// <summary>Sells inventory items to the open NPC for half their worth.</summary>
    public void Process(NPCItemSell p)
    {
        if (Player == null || _npc == null) return;

        long total = 0;
        foreach (ItemAmount sale in p.Sales)
        {
            UserItem item = Player.Character.FindItem(GridType.Inventory, sale.Id);
            if (item == null || item.IsLocked || sale.Amount <= 0 || sale.Amount > item.Amount) continue;

            total += item.GetPrice(sale.Amount) / 2;
            TakeItem(item, sale.Amount);
        }

        if (total > 0) ChangeGold(total);
    }

    /// <summary>
    /// Mends worn items back to full durability, each for the sum the repair window quotes: a third of
    /// its worth times the share worn, three times that for a weapon.
    /// </summary>
    public void Process(NPCItemRepair p)
    {
        if (Player == null || _npc?.Respawn.NPC.Flag != NPCFlag.Repair) return;

        foreach (ItemGrid repair in p.Repairs)
        {
            UserItem item = Player.Character.FindItem(repair.Grid, repair.Id);
            if (item == null || !item.Info.CanRepair || item.Info.Durability <= 0 || item.Durability >= item.Info.Durability) continue;

            long cost = (int)(item.GetPrice(item.Amount) / 3F / item.Info.Durability * (item.Info.Durability - item.Durability));
            if (item.Info.Type == ItemType.Weapon) cost *= 3;
            if (cost > Player.Character.Gold)
            {
                SystemMessage("You do not have enough gold to repair that.");
                break;
            }

            ChangeGold(-cost);
            item.Durability = item.Info.Durability;
            Send(new ItemDurabilityChanged { Grid = item.Grid, Id = item.Id, Durability = item.Durability });
        }
    }

    #endregion

    #region Trade

    /// <summary>Two players' open trade: what each offers and whether each has confirmed.</summary>
    private class Trade
    {
        public PlayerConnection First, Second;
        public readonly Dictionary<PlayerConnection, List<UserItem>> Items = new();
        public readonly Dictionary<PlayerConnection, long> Gold = new();
        public readonly HashSet<PlayerConnection> Confirmed = new();

        public PlayerConnection Partner(PlayerConnection connection) => connection == First ? Second : First;
    }

    /// <summary>
    /// Opens a trade with the named player, or without a name the one on the cell faced, who must stand near
    /// on the same map and not be trading.
    /// </summary>
    public void Process(TradeOpen p)
    {
        if (Player == null || _trade != null || Player.Dead) return;

        Point front = Player.Location.Move(Player.Direction, 1);
        PlayerConnection partner = _world.PlayersOn(Player.Map).FirstOrDefault(x => x != Player &&
            (string.IsNullOrEmpty(p.Name) ? x.Location == front : string.Equals(x.Character.Name, p.Name, StringComparison.OrdinalIgnoreCase)))?.Connection;
        if (partner == null || partner._trade != null || partner.Player.Dead || !partner.Player.Location.InRange(Player.Location, 3)) return;

        Trade trade = new() { First = this, Second = partner };
        foreach (PlayerConnection side in new[] { this, partner })
        {
            trade.Items[side] = new List<UserItem>();
            trade.Gold[side] = 0;
            side._trade = trade;
            side.Send(new TradeOpen { Name = trade.Partner(side).Player.Character.Name });
        }
    }

    private void OfferItem(UserItem item, int amount)
    {
        if (_trade == null || !MovableGrids.Contains(item.Grid) || amount <= 0) return;

        _trade.Confirmed.Clear();
        if (amount < item.Amount)
        {
            TakeItem(item, amount);
            item = new UserItem(item) { Id = _world.NextItemId(), Amount = amount };
        }
        else
        {
            Send(new ItemAmountChanged { Grid = item.Grid, Id = item.Id, Amount = 0 });
            Player.Character.Items.Remove(item);
        }
        _trade.Items[this].Add(item);

        Send(new ItemGained { Item = new UserItem(item) { Grid = GridType.TradeYour, Slot = _trade.Items[this].Count - 1 }, Gained = false });
        _trade.Partner(this).Send(new TradePartnerItem { Item = item });
    }

    public void Process(TradeGold p)
    {
        if (_trade == null || p.Amount < 0 || p.Amount > Player.Character.Gold) return;

        _trade.Confirmed.Clear();
        _trade.Gold[this] = p.Amount;
        Send(new TradeGold { Amount = p.Amount });
        _trade.Partner(this).Send(new TradePartnerGold { Amount = p.Amount });
    }

    /// <summary>When both sides have confirmed, each gets what the other offered.</summary>
    public void Process(TradeConfirm p)
    {
        if (_trade == null) return;

        Trade trade = _trade;
        trade.Confirmed.Add(this);
        if (trade.Confirmed.Count < 2) return;

        foreach (PlayerConnection side in new[] { trade.First, trade.Second })
        {
            PlayerConnection partner = trade.Partner(side);
            long gold = trade.Gold[partner] - trade.Gold[side];
            if (gold != 0) side.ChangeGold(gold);
            foreach (UserItem item in trade.Items[partner])
                side.GiveItem(item, true);
            trade.Items[partner].Clear();
        }

        EndTrade();
    }

    public void Process(TradeClose p) => EndTrade();

    /// <summary>Closes the trade on both sides; items still on offer go back to their owners.</summary>
    private void EndTrade()
    {
        Trade trade = _trade;
        if (trade == null) return;

        foreach (PlayerConnection side in new[] { trade.First, trade.Second })
        {
            side._trade = null;
            if (side.Player == null) continue;

            foreach (UserItem item in trade.Items[side])
                side.GiveItem(item, false);
            side.Send(new TradeClose());
        }
    }

    #endregion
}
