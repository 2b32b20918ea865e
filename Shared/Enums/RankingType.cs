using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// None is the zero value left out of the ranking list; 1 to 5 rank by level.
/// </summary>
public enum RankingType
{
    None,
    Level,
    [Description("Hero Level")]
    HeroLevel,
    [Description("Hero Unlocks")]
    HeroUnlocks,
    Fishing,
    Hybrid,
    Experience,
    Achievements,
    Collections,
    Bestiary,
    [Description("Account Level")]
    AccountLevel,
}
