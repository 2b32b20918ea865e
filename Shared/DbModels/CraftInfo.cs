/*
 * Describe crafting recipes for the game database: each recipe names its result item and amount
 * and lists material rows, each with an item, amount, durability and stats.
 */
using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class CraftInfo : DbObject
{
    public ItemInfo Result { get; set; }
    public int Amount { get; set; } = 1;
    public CraftCategory Category { get; set; }
    public int Order { get; set; }
    public Stats Stats { get; set; } = new();
    public List<CraftMaterialInfo> Materials { get; set; } = new();
}

public class CraftMaterialInfo : DbObject
{
    public ItemInfo Item { get; set; }
    public int Amount { get; set; } = 1;
    public int Durability { get; set; }
    public Stats Stats { get; set; } = new();
}
