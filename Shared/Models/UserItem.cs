using Shared.DbModels;
using Shared.Enums;

namespace Shared.Models;

/// <summary>An item a player holds: its kind (Info) and what is particular to this one.</summary>
public class UserItem
{
    public long Id { get; set; }
    public ItemInfo Info { get; set; }
    public int Amount { get; set; } = 1;
    public int Durability { get; set; }
    public GridType Grid { get; set; }
    public int Slot { get; set; }
    public Stats Stats { get; set; } = new();
    public Stats SealedStats { get; set; } = new();

    public bool IsBound { get; set; }
    public bool IsLocked { get; set; }
    public bool IsGameStore { get; set; }
    public bool IsWorthless { get; set; }
    public bool IsNew { get; set; }
    /// <summary>Whether the item may be used up as a crafting material.</summary>
    public bool IsMaterial { get; set; } = true;

    public UserItem()
    {
    }

    public UserItem(ItemInfo info)
    {
        Info = info;
        Durability = info?.Durability ?? 0;
    }

    /// <summary>One of the items an NPC good sells.</summary>
    public UserItem(NPCGoodInfo good) : this(good.Item)
    {
    }

    /// <summary>What one purchase of a game store item gives.</summary>
    public UserItem(GameStoreInfo store) : this(store.Item)
    {
        Amount = store.Amount;
    }

    /// <summary>A copy of another item, with copies of its stats.</summary>
    public UserItem(UserItem item)
    {
        Id = item.Id;
        Info = item.Info;
        Amount = item.Amount;
        Durability = item.Durability;
        Grid = item.Grid;
        Slot = item.Slot;
        Stats = new Stats(item.Stats);
        SealedStats = new Stats(item.SealedStats);
        IsBound = item.IsBound;
        IsLocked = item.IsLocked;
        IsGameStore = item.IsGameStore;
        IsWorthless = item.IsWorthless;
        IsNew = item.IsNew;
        IsMaterial = item.IsMaterial;
    }

    /// <summary>The shop value of this many of the item, at the kind's price each.</summary>
    public long GetPrice(long amount) => (Info?.Price ?? 0) * amount;

    /// <summary>
    /// Whether two items are the same kind with the same particulars, so they can stack;
    /// checkDurability also asks for equal durability.
    /// </summary>
    public bool IsMatch(UserItem item, bool checkDurability)
    {
        if (item == null || Info != item.Info || IsBound != item.IsBound || IsGameStore != item.IsGameStore) return false;
        if (checkDurability && Durability != item.Durability) return false;

        return (Stats ?? new Stats()).IsMatch(item.Stats) && (SealedStats ?? new Stats()).IsMatch(item.SealedStats);
    }
}
