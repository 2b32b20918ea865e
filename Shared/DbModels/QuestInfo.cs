/*
 * Describe quests for the game database: a quest row holds its class and level requirements, an
 * optional earlier quest, and lists of target and reward rows. ClientQuest is marked JsonIgnore,
 * so DbContext neither saves nor loads it.
 */
using Newtonsoft.Json;
using Shared.Enums;
using Shared.Models;

namespace Shared.DbModels;

public class QuestInfo : DbObject
{
    public string QuestName { get; set; }
    public string Description { get; set; }
    public QuestCategory Category { get; set; }
    public QuestType QuestType { get; set; }
    public QuestRepeat Repeatable { get; set; }
    public RequiredMirClass RequiredClass { get; set; } = RequiredMirClass.All;
    public int RequiredLevel { get; set; }
    public int Order { get; set; }
    public int TaskCount { get; set; } = 1;
    public QuestInfo PreviousQuest { get; set; }
    public List<QuestTargetInfo> Targets { get; set; } = new();
    public List<QuestRewardInfo> Rewards { get; set; } = new();

    /// <summary>The player's progress on this quest, linked on the client when it arrives.</summary>
    [JsonIgnore]
    public UserQuest ClientQuest { get; set; }

    public override string ToString() => QuestName;
}

/// <summary>
/// A target may link a map, monster, item and NPC respawn; any of these can be null, which is saved
/// as JSON null and read back as null.
/// </summary>
public class QuestTargetInfo : DbObject
{
    public MapInfo Map { get; set; }
    public MonsterInfo Monster { get; set; }
    public ItemInfo Item { get; set; }
    public NPCRespawnInfo NPCRespawn { get; set; }
    /// <summary>
    /// Defaults to None, the zero member of WindowType.
    /// </summary>
    public WindowType Window { get; set; } = WindowType.None;
}

public class QuestRewardInfo : DbObject
{
    public ItemInfo Item { get; set; }
    public int Amount { get; set; } = 1;
    public RequiredMirClass RequiredClass { get; set; } = RequiredMirClass.All;
    public Stats Stats { get; set; } = new();
}
