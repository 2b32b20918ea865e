using Shared.DbModels;

namespace Shared.Models;

public class UserMagic
{
    public MagicInfo Info { get; set; }
    public int Level { get; set; }
    public long Experience { get; set; }
    /// <summary>The zero-based bar key (0-11 F1-F12, 12-23 Ctrl F1-F12), -1 for none.</summary>
    public int Key { get; set; } = -1;
    public bool AutoUse { get; set; }
    public DateTime NextCastTime { get; set; }

    public int SkillKey => Key;

    /// <summary>Mana to cast: the spell's base cost plus its cost per level.</summary>
    public int Cost => Info == null ? 0 : Info.BaseCost + Level * Info.LevelCost;
}
