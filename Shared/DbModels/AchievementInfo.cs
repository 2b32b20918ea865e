/*
 * Describe achievements for the game database. Each achievement row has a target amount, an
 * optional earlier achievement and a list of reward rows. DbContext saves these links as Indexes
 * and relinks them on load.
 */
using Newtonsoft.Json;
using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class AchievementInfo : DbObject
{
    public string Title { get; set; }
    public AchievementType AchievementType { get; set; }
    public int Order { get; set; }
    public int TargetAmount { get; set; } = 1;
    /// <summary>
    /// Null when the achievement has no earlier one, and saved as JSON null.
    /// </summary>
    public AchievementInfo PreviousAchievement { get; set; }
    public List<AchievementRewardInfo> Rewards { get; set; } = new();

    /// <summary>Set on the client when the player has it.</summary>
    [JsonIgnore]
    public bool Achieved { get; set; }

    public override string ToString() => Title;
}

/// <summary>
/// A new reward starts with Amount 1, every class allowed and an empty Stats.
/// </summary>
public class AchievementRewardInfo : DbObject
{
    public ItemInfo Item { get; set; }
    public int Amount { get; set; } = 1;
    public RequiredMirClass RequiredClass { get; set; } = RequiredMirClass.All;
    public Stats Stats { get; set; } = new();
}
