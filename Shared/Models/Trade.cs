using Shared.DbModels;
using Shared.Enums;

namespace Shared.Models;

/// <summary>An NPC good as the player sees it: how many bought, and how many the player keeps stocked.</summary>
public class ClientSale
{
    public NPCGoodInfo Info { get; set; }
    public int PurchaseCount { get; set; }
    public int AutoBuyAmount { get; set; }

    public ClientSale()
    {
    }

    public ClientSale(ClientSale sale, int autoBuyAmount)
    {
        Info = sale.Info;
        PurchaseCount = sale.PurchaseCount;
        AutoBuyAmount = autoBuyAmount;
    }
}

/// <summary>The player's purchases of a game store item until its stock resets.</summary>
public class GameStoreSale
{
    public GameStoreInfo Info { get; set; }
    public int PurchaseCount { get; set; }
    public DateTime NextReset { get; set; }
}

/// <summary>An amount of an item, by the item's id.</summary>
public class ItemAmount
{
    public long Id { get; set; }
    public int Amount { get; set; }
}

/// <summary>An item identified by its id and the grid it lies in.</summary>
public class ItemGrid
{
    public long Id { get; set; }
    public GridType Grid { get; set; }
}

public class DropFilter
{
    public ItemInfo Item { get; set; }
    public PickUpRule Rule { get; set; }
    public bool AutoSell { get; set; }
}

public class UserMail
{
    public int Id { get; set; }
    public string Sender { get; set; }
    public string Message { get; set; }
    public DateTime ExpiryDate { get; set; }
    public List<UserItem> Items { get; set; } = new();
}

public class UserMarket
{
    public int Id { get; set; }
    public UserItem Item { get; set; }
    public int Price { get; set; }
    public DateTime ExpiryDate { get; set; }
}

public class MarketHistory
{
    public UserItem Item { get; set; }
    public int Amount { get; set; }
    public int Price { get; set; }
    public bool Purchased { get; set; }
    public DateTime DateTime { get; set; }
}

public class ClientGameGoldOrder
{
    public int Id { get; set; }
    public DateTime OrderDate { get; set; }
    public int OrderAmount { get; set; }
    public decimal OrderCost { get; set; }
    public OrderStatus Status { get; set; }
}

public class ClientPaymentHistory
{
    public DateTime PaymentDate { get; set; }
    public decimal Amount { get; set; }
    public string Method { get; set; }
}
