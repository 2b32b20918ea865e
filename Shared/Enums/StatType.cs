/*
 * Name the stats that items, sets, rewards, collection targets and crafts carry in their Stats.
 * Members are numbered by position from None at 0 to OverrideRequirementValue at 85. Description
 * attributes give spaced display names to most members.
 */
using System.ComponentModel;

namespace Shared.Enums;

public enum StatType
{
    /// <summary>
    /// The zero member, so a default StatType names no stat.
    /// </summary>
    None,
    [Description("Max MP")]
    MaxMP,
    HP,
    MP,
    Slot,
    [Description("Min AC")]
    MinAC,
    [Description("Min MAC")]
    MinMAC,
    [Description("Free Space")]
    FreeSpace,
    Holy,
    [Description("Poison Resist")]
    PoisonResist,
    [Description("Min DC")]
    MinDC,
    [Description("Min MC")]
    MinMC,
    [Description("Min SC")]
    MinSC,
    Accuracy,
    Agility,
    [Description("Max HP")]
    MaxHP,
    [Description("Hp Rate")]
    HpRate,
    [Description("Hp Drain Rate")]
    HpDrainRate,
    [Description("Mp Rate")]
    MpRate,
    [Description("Mp Drain Rate")]
    MpDrainRate,
    [Description("Experience Rate")]
    ExperienceRate,
    /// <summary>
    /// AC, MAC, DC, MC and SC sit at 21, 23, 25, 27 and 29, each just before its Max member. Their
    /// Min members sit apart, at 5, 6 and 10 to 12.
    /// </summary>
    AC,
    [Description("Max AC")]
    MaxAC,
    MAC,
    [Description("Max MAC")]
    MaxMAC,
    DC,
    [Description("Max DC")]
    MaxDC,
    MC,
    [Description("Max MC")]
    MaxMC,
    SC,
    [Description("Max SC")]
    MaxSC,
    /// <summary>
    /// This stat is separate from ItemInfoStat.Level, which in ItemInfo.GetStats keeps out a row
    /// until the wearer reaches that level.
    /// </summary>
    Level,
    /// <summary>
    /// The Negation, Poison, Frozen, Debuff and Paralysis members come in threes, each ordered MAC,
    /// PAD, SC.
    /// </summary>
    [Description("Random MAC Negation")]
    RandomMACNegation,
    [Description("Random PAD Negation")]
    RandomPADNegation,
    [Description("Random SC Negation")]
    RandomSCNegation,
    [Description("Critical Damage Reduction")]
    CriticalDamageReduction,
    [Description("Random MAC Poison")]
    RandomMACPoison,
    [Description("Random PAD Poison")]
    RandomPADPoison,
    [Description("Random SC Poison")]
    RandomSCPoison,
    [Description("Random MAC Frozen")]
    RandomMACFrozen,
    [Description("Random PAD Frozen")]
    RandomPADFrozen,
    [Description("Random SC Frozen")]
    RandomSCFrozen,
    [Description("Freezing Attack")]
    FreezingAttack,
    [Description("Random MAC Debuff")]
    RandomMACDebuff,
    [Description("Random PAD Debuff")]
    RandomPADDebuff,
    [Description("Random SC Debuff")]
    RandomSCDebuff,
    [Description("Counter Attack")]
    CounterAttack,
    [Description("Random MAC Paralysis")]
    RandomMACParalysis,
    [Description("Random PAD Paralysis")]
    RandomPADParalysis,
    [Description("Random SC Paralysis")]
    RandomSCParalysis,
    [Description("Skill Attack")]
    SkillAttack,
    Unique,
    Luck,
    [Description("Quest Limit")]
    QuestLimit,
    [Description("Allow Fire Ball")]
    AllowFireBall,
    [Description("Weapon Weight")]
    WeaponWeight,
    [Description("Bag Weight")]
    BagWeight,
    [Description("Market Sell Limit")]
    MarketSellLimit,
    [Description("Market Buy Limit")]
    MarketBuyLimit,
    /// <summary>
    /// ItemRequirementType also has an MR, as flag 256; the two enums number it differently.
    /// </summary>
    MR,
    [Description("Skill Max Level")]
    SkillMaxLevel,
    [Description("Attack Speed")]
    AttackSpeed,
    [Description("All Magic Defence")]
    AllMagicDefence,
    [Description("Magic Attack")]
    MagicAttack,
    [Description("All Magic Attack")]
    AllMagicAttack,
    [Description("Magic Defence")]
    MagicDefence,
    [Description("Max Magic Attack")]
    MaxMagicAttack,
    /// <summary>
    /// The Curse members run from 67 to 76, one for each type ItemInfo.IsEquipment lists and in the
    /// same order.
    /// </summary>
    [Description("Curse Weapon")]
    CurseWeapon,
    [Description("Curse Armour")]
    CurseArmour,
    [Description("Curse Helmet")]
    CurseHelmet,
    [Description("Curse Torch")]
    CurseTorch,
    [Description("Curse Necklace")]
    CurseNecklace,
    [Description("Curse Bracelet")]
    CurseBracelet,
    [Description("Curse Ring")]
    CurseRing,
    [Description("Curse Shoes")]
    CurseShoes,
    [Description("Curse Amulet")]
    CurseAmulet,
    [Description("Curse Belt")]
    CurseBelt,
    [Description("Slot Attack")]
    SlotAttack,
    [Description("Slot Luck")]
    SlotLuck,
    [Description("Item Drop")]
    ItemDrop,
    [Description("Soulbound Skip")]
    SoulboundSkip,
    [Description("Teleportation Time")]
    TeleportationTime,
    [Description("Revival Time")]
    RevivalTime,
    [Description("Recall Time")]
    RecallTime,
    /// <summary>
    /// These two are the last members, at 84 and 85, so members added after them leave every
    /// earlier number unchanged.
    /// </summary>
    [Description("Override Requirement Type")]
    OverrideRequirementType,
    [Description("Override Requirement Value")]
    OverrideRequirementValue,
}
