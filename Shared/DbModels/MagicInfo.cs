using Shared.Enums;

namespace Shared.DbModels;

public class MagicInfo : DbObject
{
    public string Name { get; set; }
    public MagicType Type { get; set; }
    public RequiredMirClass RequiredClass { get; set; }
    public int RequiredLevel { get; set; }
    public int BaseCost { get; set; }
    public int LevelCost { get; set; }
    public int MinBasePower { get; set; }
    public int MaxBasePower { get; set; }
    public int MinLevelPower { get; set; }
    public int MaxLevelPower { get; set; }
    public bool CanAutoUse { get; set; }

    /// <summary>Mana cost at spell level 0; each level adds LevelCost (see UserMagic.Cost).</summary>
    public int Cost => BaseCost;

    /// <summary>The spell's own least power at a spell level: the base plus LevelPower per level.</summary>
    public int GetMinPower(int level) => MinBasePower + level * MinLevelPower;

    public int GetMaxPower(int level) => MaxBasePower + level * MaxLevelPower;

    public override string ToString() => Name;
}

public class GuildSkillInfo : DbObject
{
    public MagicType SkillType { get; set; }
    public GuildSkillInfo PreviousSkill { get; set; }
    public int Order { get; set; }
    public long GoldCost { get; set; }
    public long ExperienceCost { get; set; }

    public override string ToString() => SkillType.ToString();
}
