// Stand-in game server, a billing stand-in: the game store sells for what the character holds; game gold orders stay unpaid.
using System.Runtime.CompilerServices;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace GameServer;

public partial class PlayerConnection
{
    /// <summary>Each character's store purchases, and each account's game gold orders (none is ever paid here).</summary>
    private static readonly ConditionalWeakTable<CharacterRecord, List<GameStoreSale>> StoreSales = new();
    private static readonly ConditionalWeakTable<Account, List<ClientGameGoldOrder>> GoldOrders = new();

    private List<GameStoreSale> Sales => StoreSales.GetOrCreateValue(Player.Character);
    private List<ClientGameGoldOrder> Orders => GoldOrders.GetOrCreateValue(Account);

    /// <summary>What the account owes for orders not yet paid.</summary>
    private decimal Outstanding => Orders.Where(x => x.Status is OrderStatus.Pending or OrderStatus.NoPayment).Sum(x => x.OrderCost);

    private void SendStoreSales()
    {
        Send(new GameStoreSaleList { List = Sales.ToList() });
        Send(new GameGoldOrderList { List = Orders.ToList(), CurrentBalance = Outstanding });
    }

    /// <summary>
    /// Takes the cost in the currency: gold from the purse, other items from inventory stacks. The
    /// stand-in keeps no game gold (the paid currency), so nothing is bought with it.
    /// </summary>
    private bool Pay(ItemInfo currency, long cost)
    {
        if (currency.Effect == ItemEffect.Gold)
        {
            if (cost > Player.Character.Gold) return false;
            ChangeGold(-cost);
            return true;
        }

        if (currency.Effect == ItemEffect.GameGold) return false;

        List<UserItem> stacks = Player.Character.Items.Where(x => x.Grid == GridType.Inventory && x.Info == currency && !x.IsLocked).ToList();
        if (stacks.Sum(x => (long)x.Amount) < cost) return false;

        foreach (UserItem stack in stacks)
        {
            int taken = (int)Math.Min(stack.Amount, cost);
            TakeItem(stack, taken);
            if ((cost -= taken) == 0) break;
        }
        return true;
    }

    /// <summary>Buys amount of a store entry, within its stock, if the character can pay; game gold itself is never sold.</summary>
    public void Process(GameStoreBuy p)
    {
        if (Player == null) return;

        GameStoreInfo info = _world.Context.GetItems<GameStoreInfo>().FirstOrDefault(x => x.Index == p.Id);
        // One go buys up to the stack size or 20, whichever is smaller (50 for a stack size of 0), as the store window offers.
        if (info?.Item == null || info.Currency == null || info.Item.Effect == ItemEffect.GameGold || p.Amount <= 0 ||
            p.Amount > (info.Item.StackSize == 0 ? 50 : Math.Min(info.Item.StackSize, 20))) return;

        GameStoreSale sale = Sales.FirstOrDefault(x => x.Info == info);
        if (info.Restock != RestockType.Unlimited && (sale?.PurchaseCount ?? 0) + p.Amount > info.Stock) return;

        if (!Pay(info.Currency, (long)info.Price * p.Amount)) return;

        for (long left = (long)info.Amount * p.Amount; left > 0; left -= Math.Max(1, info.Item.StackSize))
            GiveItem(new UserItem(info.Item) { Id = _world.NextItemId(), Amount = (int)Math.Min(left, Math.Max(1, info.Item.StackSize)), IsGameStore = true }, true);

        if (sale == null) Sales.Add(sale = new GameStoreSale { Info = info, NextReset = DateTime.MaxValue });
        sale.PurchaseCount += p.Amount;
        Send(new GameStoreSaleUpdate { Sale = sale });
    }

    /// <summary>Records an order for game gold at the cost the window shows; it waits for a payment the stand-in never receives.</summary>
    public void Process(GameStoreOrder p)
    {
        if (Player == null || p.OrderAmount < 100) return;

        ClientGameGoldOrder order = new()
        {
            Id = Orders.Count + 1, OrderDate = _world.Time.CurrentTime, OrderAmount = p.OrderAmount, OrderCost = p.OrderAmount * .01M, Status = OrderStatus.Pending,
        };
        Orders.Add(order);
        Send(new GameGoldOrder { Order = order, CurrentBalance = Outstanding });
    }

    /// <summary>"I have paid": no payment ever arrives here, so the order stays unpaid.</summary>
    public void Process(GameStorePaid p) => SetOrderStatus(p.Id, OrderStatus.NoPayment);

    public void Process(GameStoreCancel p) => SetOrderStatus(p.Id, OrderStatus.Cancelled);

    private void SetOrderStatus(int id, OrderStatus status)
    {
        ClientGameGoldOrder order = Account == null ? null : Orders.FirstOrDefault(x => x.Id == id && x.Status is OrderStatus.Pending or OrderStatus.NoPayment);
        if (order == null) return;

        order.Status = status;
        Send(new GameGoldOrderStatus { Id = id, Status = status, OrderAmount = order.OrderAmount, OrderCost = order.OrderCost, CurrentBalance = Outstanding });
    }
}
