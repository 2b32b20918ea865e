// Stand-in game server: the players' market (sell orders, pre-orders as buy orders, searches and history).
using System.Runtime.CompilerServices;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

public partial class PlayerConnection
{
    /// <summary>An order on the market: items offered for sale, or (Buy) items wanted with their gold held.</summary>
    private class MarketOrder
    {
        public int Id;
        public CharacterRecord Owner;
        public UserItem Item;
        public int Price;
        public DateTime Expiry;
        public bool Buy;

        public UserMarket ToClient() => new() { Id = Id, Item = Item, Price = Price, ExpiryDate = Expiry };
    }

    /// <summary>The world's market: every order and each character's trades.</summary>
    private class MarketBook
    {
        public readonly List<MarketOrder> Orders = new();
        public readonly Dictionary<CharacterRecord, List<MarketHistory>> History = new();
        public int NextId;
    }

    private static readonly ConditionalWeakTable<GameWorld, MarketBook> Markets = new();

    /// <summary>The tax on a sale and how long an order stands, as SharedSettings tells the client.</summary>
    private const double MarketTax = 0.07;
    private static readonly TimeSpan MarketDuration = TimeSpan.FromDays(7);

    /// <summary>The orders the user's last search found, by their position in its results.</summary>
    private List<MarketOrder> _marketResults = new();

    private MarketBook Market => Markets.GetValue(_world, _ => new MarketBook());

    private IEnumerable<MarketOrder> OpenOrders(bool buy) =>
        Market.Orders.Where(x => x.Buy == buy && x.Item.Amount > 0 && x.Expiry > _world.Time.CurrentTime);

    private void SendMarketOrders()
    {
        Send(new MarketOrders
        {
            SellOrders = OpenOrders(false).Where(x => x.Owner == Player.Character).Select(x => x.ToClient()).ToList(),
            BuyOrders = OpenOrders(true).Where(x => x.Owner == Player.Character).Select(x => x.ToClient()).ToList(),
            History = Market.History.TryGetValue(Player.Character, out List<MarketHistory> history) ? history.ToList() : new List<MarketHistory>(),
        });
    }

    /// <summary>The character's connection while it is in the game.</summary>
    private static PlayerConnection Playing(CharacterRecord character) =>
        character.Account.Connection is { IsConnected: true, Player: { } player } connection && player.Character == character ? connection : null;

    /// <summary>Gives gold to a character, online or not.</summary>
    private static void PayGold(CharacterRecord character, long amount)
    {
        if (Playing(character) is { } connection) connection.ChangeGold(amount);
        else character.Gold += amount;
    }

    /// <summary>Gives an item to a character's inventory, online or not.</summary>
    private static void DeliverItem(CharacterRecord character, UserItem item)
    {
        if (Playing(character) is { } connection)
        {
            connection.GiveItem(item, true);
            return;
        }

        item.Grid = GridType.Inventory;
        item.Slot = Functions.GetFreeSlot(character.Items.Where(x => x.Grid == GridType.Inventory));
        character.Items.Add(item);
    }

    /// <summary>Records a trade in the character's history and tells it, if online, of the order's new amount.</summary>
    private void Traded(MarketOrder order, CharacterRecord character, int amount, bool purchased)
    {
        MarketHistory entry = new() { Item = new UserItem(order.Item) { Amount = amount }, Amount = amount, Price = order.Price, Purchased = purchased, DateTime = _world.Time.CurrentTime };
        if (!Market.History.TryGetValue(character, out List<MarketHistory> history)) Market.History[character] = history = new List<MarketHistory>();
        history.Insert(0, entry);

        if (Playing(character) is not { } connection) return;
        connection.Send(new MarketHistoryUpdate { History = entry });
        if (character == order.Owner && connection != this) connection.Send(new MarketUpdate { Market = order.ToClient() });
    }

    private long AfterTax(long gross) => gross - (long)(gross * MarketTax);

    /// <summary>Finds the open orders (or pre-orders) whose item's name holds the text, of the type asked (Nothing for any).</summary>
    public void Process(MarketSearch p)
    {
        if (Player == null) return;

        _marketResults = OpenOrders(p.PreOrders)
            .Where(x => (p.ItemType == ItemType.Nothing || x.Item.Info.Type == p.ItemType) &&
                        (string.IsNullOrEmpty(p.ItemName) || x.Item.Info.ItemName.Contains(p.ItemName, StringComparison.OrdinalIgnoreCase)))
            .OrderBy(x => x.Item.Info.ItemName).ThenBy(x => p.PreOrders ? -x.Price : x.Price).ToList();

        Send(new MarketSearchResult { Count = _marketResults.Count, PreOrders = p.PreOrders });
    }

    public void Process(MarketGetListings p)
    {
        if (Player == null || _marketResults.Count == 0) return;

        MarketListings listings = new() { PreOrders = _marketResults[0].Buy };
        foreach (int index in p.Indexes.Where(x => x >= 0 && x < _marketResults.Count).Distinct())
            listings.Listings[index] = _marketResults[index].ToClient();
        Send(listings);
    }

    /// <summary>Puts (part of) an inventory or storage stack up for sale for the market's duration.</summary>
    public void Process(MarketPlaceSellOrder p)
    {
        if (Player == null) return;

        UserItem item = Player.Character.FindItem(p.Grid, p.ItemId);
        if (item == null || !MovableGrids.Contains(p.Grid) || item.IsLocked || item.IsBound || p.Amount <= 0 || p.Amount > item.Amount || p.PriceEach <= 0) return;

        MarketOrder order = new()
        {
            Id = ++Market.NextId, Owner = Player.Character, Price = p.PriceEach, Expiry = _world.Time.CurrentTime + MarketDuration,
            Item = new UserItem(item) { Id = _world.NextItemId(), Amount = p.Amount, Grid = GridType.None, Slot = 0 },
        };
        TakeItem(item, p.Amount);
        Market.Orders.Add(order);
        Send(new MarketSellOrder { Market = order.ToClient() });
    }

    /// <summary>Asks for an amount of an item at a price each; the gold is held until the order is filled or cancelled.</summary>
    public void Process(MarketPlacePreOrder p)
    {
        if (Player == null || p.Item?.Info == null || p.Item.Amount <= 0 || p.Item.Amount > p.Item.Info.StackSize || p.PriceEach <= 0) return;

        long cost = (long)p.PriceEach * p.Item.Amount;
        if (cost > Player.Character.Gold) return;

        ChangeGold(-cost);
        MarketOrder order = new()
        {
            Id = ++Market.NextId, Owner = Player.Character, Price = p.PriceEach, Expiry = _world.Time.CurrentTime + MarketDuration, Buy = true,
            Item = new UserItem(p.Item.Info) { Amount = p.Item.Amount },
        };
        Market.Orders.Add(order);
        Send(new MarketBuyOrder { Market = order.ToClient() });
    }

    /// <summary>Buys from someone else's sell order: the buyer pays the price, the seller gets it less the market's tax.</summary>
    public void Process(MarketFillSellOrder p)
    {
        if (Player == null) return;

        MarketOrder order = OpenOrders(false).FirstOrDefault(x => x.Id == p.Id);
        if (order == null || order.Owner == Player.Character || p.Amount <= 0 || p.Amount > order.Item.Amount) return;

        int amount = (int)p.Amount;
        long cost = (long)order.Price * amount;
        if (cost > Player.Character.Gold) return;

        ChangeGold(-cost);
        order.Item.Amount -= amount;
        GiveItem(new UserItem(order.Item) { Id = _world.NextItemId(), Amount = amount }, true);
        PayGold(order.Owner, AfterTax(cost));

        Send(new MarketUpdate { Market = order.ToClient() });
        Traded(order, Player.Character, amount, true);
        Traded(order, order.Owner, amount, false);
    }

    /// <summary>Sells into someone else's pre-order from a matching stack: the seller gets the price less tax, the buyer the items.</summary>
    public void Process(MarketFillPreOrder p)
    {
        if (Player == null) return;

        MarketOrder order = OpenOrders(true).FirstOrDefault(x => x.Id == p.Id);
        UserItem item = Player.Character.FindItem(p.Grid, p.ItemId);
        if (order == null || item == null || !MovableGrids.Contains(p.Grid) || order.Owner == Player.Character || item.Info != order.Item.Info ||
            item.IsLocked || item.IsBound || p.Amount <= 0 || p.Amount > order.Item.Amount || p.Amount > item.Amount) return;

        int amount = (int)p.Amount;
        UserItem sold = new(item) { Id = _world.NextItemId(), Amount = amount };
        TakeItem(item, amount);
        order.Item.Amount -= amount;
        ChangeGold(AfterTax((long)order.Price * amount));
        DeliverItem(order.Owner, sold);

        Send(new MarketUpdate { Market = order.ToClient() });
        Traded(order, Player.Character, amount, false);
        Traded(order, order.Owner, amount, true);
    }

    /// <summary>Takes (part of) the user's own sell order off the market, back into the inventory.</summary>
    public void Process(MarketCancelSellOrder p)
    {
        MarketOrder order = Market.Orders.FirstOrDefault(x => x.Id == p.Id && !x.Buy && x.Owner == Player?.Character);
        if (order == null || p.Amount <= 0 || p.Amount > order.Item.Amount) return;

        order.Item.Amount -= (int)p.Amount;
        GiveItem(new UserItem(order.Item) { Id = _world.NextItemId(), Amount = (int)p.Amount }, false);
        Send(new MarketUpdate { Market = order.ToClient() });
    }

    /// <summary>Withdraws (part of) the user's own pre-order; its held gold comes back.</summary>
    public void Process(MarketCancelBuyOrder p)
    {
        MarketOrder order = Market.Orders.FirstOrDefault(x => x.Id == p.Id && x.Buy && x.Owner == Player?.Character);
        if (order == null || p.Amount <= 0 || p.Amount > order.Item.Amount) return;

        order.Item.Amount -= (int)p.Amount;
        ChangeGold(order.Price * p.Amount);
        Send(new MarketUpdate { Market = order.ToClient() });
    }

    private long LastSold(UserItem item) =>
        Market.History.Values.SelectMany(x => x).Where(x => x.Item.Info == item.Info).OrderByDescending(x => x.DateTime).FirstOrDefault()?.Price ?? 0;

    /// <summary>For a seller: the last price, the pre-orders wanting the item and their best price, and the cheapest listing.</summary>
    public void Process(Shared.Network.Game.MarketSellOrderSummary p)
    {
        if (Player == null || p.Item?.Info == null) return;

        List<MarketOrder> wanted = OpenOrders(true).Where(x => x.Item.Info == p.Item.Info).ToList();
        Send(new Shared.Network.Server.MarketSellOrderSummary
        {
            Item = p.Item, LastSold = LastSold(p.Item), OrderCount = wanted.Count, BestPrice = wanted.Select(x => (long)x.Price).DefaultIfEmpty().Max(),
            CheapestListing = OpenOrders(false).Where(x => x.Item.Info == p.Item.Info).Select(x => (long)x.Price).DefaultIfEmpty().Min(),
        });
    }

    /// <summary>For a buyer: the last price, the listings of the item and their best price, and the highest pre-order.</summary>
    public void Process(Shared.Network.Game.MarketPreOrderSummary p)
    {
        if (Player == null || p.Item?.Info == null) return;

        List<MarketOrder> offered = OpenOrders(false).Where(x => x.Item.Info == p.Item.Info).ToList();
        Send(new Shared.Network.Server.MarketPreOrderSummary
        {
            Item = p.Item, LastSold = LastSold(p.Item), OrderCount = offered.Count, BestPrice = offered.Select(x => (long)x.Price).DefaultIfEmpty().Min(),
            HighestListing = OpenOrders(true).Where(x => x.Item.Info == p.Item.Info).Select(x => (long)x.Price).DefaultIfEmpty().Max(),
        });
    }
}
