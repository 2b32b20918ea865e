using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class ItemInfo : DbObject
{
    public string ItemName { get; set; }
    public ItemType Type { get; set; }
    public ItemEffect Effect { get; set; }
    public ItemRarity Rarity { get; set; }
    public RequiredMirClass RequiredClass { get; set; } = RequiredMirClass.All;
    public ItemRequirementType RequiredType { get; set; }
    public int RequiredAmount { get; set; }
    public int Shape { get; set; }
    public int DefaultImage { get; set; }
    public int AlternateImage { get; set; } = -1;
    public int Weight { get; set; }
    public int Durability { get; set; }
    public int StackSize { get; set; } = 1;
    public int Price { get; set; }
    public bool BreakOnDeath { get; set; }
    public bool CanRepair { get; set; } = true;
    public bool CanMarket { get; set; } = true;
    public bool CanAutoBuff { get; set; }
    public int Extra { get; set; }
    public List<CollectionTargetInfo> CollectionTargets { get; set; } = new();

    public List<ItemInfoStat> ItemStats { get; set; } = new();

    public bool IsEquipment => Type is ItemType.Weapon or ItemType.Armour or ItemType.Helmet or ItemType.Torch
        or ItemType.Necklace or ItemType.Bracelet or ItemType.Ring or ItemType.Shoes or ItemType.Amulet or ItemType.Belt;

    /// <summary>
    /// The item's base stats for a wearer of this class and level: every row whose class
    /// matches and whose level is at most the given level.
    /// </summary>
    public Stats GetStats(MirClass job, int level)
    {
        Stats stats = new();

        foreach (ItemInfoStat stat in ItemStats)
            if (Functions.IsCorrectClass(job, stat.RequiredClass) && level >= stat.Level)
                stats.Add(stat.Stat, stat.Amount);

        return stats;
    }

    public override string ToString() => ItemName;
}

/// <summary>One base stat of an item, for the classes and from the level it names.</summary>
public class ItemInfoStat
{
    public StatType Stat { get; set; }
    public int Amount { get; set; }
    public RequiredMirClass RequiredClass { get; set; } = RequiredMirClass.All;
    public int Level { get; set; }
}
