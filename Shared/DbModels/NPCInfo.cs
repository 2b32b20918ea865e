/*
 * Describe NPCs for the game database: an NPC row lists where it respawns and which goods it
 * sells, and each respawn and good links back to its NPC. DbContext saves the lists and the
 * back-links as separate columns, so changing one does not change the other.
 */
using Shared.Enums;

namespace Shared.DbModels;

public class NPCInfo : DbObject
{
    public string Description { get; set; }
    public string FileName { get; set; }
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Nullable, so an NPC may have no flag at all, which is saved as JSON null.
    /// </summary>
    public NPCFlag? Flag { get; set; }
    public List<NPCRespawnInfo> Respawns { get; set; } = new();
    public List<NPCGoodInfo> Sales { get; set; } = new();

    public override string ToString() => Description;
}

public class NPCRespawnInfo : DbObject
{
    public NPCInfo NPC { get; set; }
    public MapInfo Map { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Image { get; set; }

    /// <summary>
    /// Null when no NPC is linked, and ToString then gives null too.
    /// </summary>
    public string NPCName => NPC?.Description;

    public override string ToString() => NPCName;
}

/// <summary>A good that an NPC sells.</summary>
public class NPCGoodInfo : DbObject
{
    public NPCInfo NPC { get; set; }
    public ItemInfo Item { get; set; }
    public ItemInfo Currency { get; set; }
    public int Price { get; set; }
    public int Order { get; set; }
    public RestockType Restock { get; set; } = RestockType.Unlimited;
    public int Stock { get; set; }
    public bool CanAutoBuy { get; set; }
}
