/*
 * Holds the player's achievement counters as long properties. GetCount maps an AchievementType to
 * its counter. CopyFromTo overwrites one object's counters with another's in place, so any code
 * already holding the target object sees the new values without swapping references.
 */
using Shared.Enums;

namespace Shared;

/// <summary>
/// The player's running counts that achievements are measured against, one per AchievementType.
/// </summary>
public class AchievementStats
{
    /// <summary>
    /// Each counter is a plain settable property, so other code fills and updates it directly, and
    /// GetCount below reads it by type.
    /// </summary>
    public long Introduction { get; set; }
    public long TextMessages { get; set; }
    public long Shouts { get; set; }
    public long GoldCollected { get; set; }
    public long GoldSpent { get; set; }
    public long Level { get; set; }
    public long MapWinsInARow { get; set; }
    public long MapsParticipated { get; set; }
    public long MapWins { get; set; }
    public long MapDeaths { get; set; }
    public long Kills { get; set; }
    public long ItemWeight { get; set; }
    public long InventoryItems { get; set; }
    public long ItemsSeen { get; set; }
    public long MonstersSeen { get; set; }

    /// <summary>
    /// Seconds spent online.
    /// </summary>
    public long OnlineTime { get; set; }

    public long YerArcher { get; set; }

    /// <summary>
    /// Returns the counter that matches the type. Any type without an arm here yields 0, so an
    /// achievement kind that needs progress must have both a counter and an arm here, or its count
    /// always reads as zero.
    /// </summary>
    public long GetCount(AchievementType type) => type switch
    {
        AchievementType.Introduction => Introduction,
        AchievementType.Text_Message_Counter => TextMessages,
        AchievementType.Shout_Counter => Shouts,
        AchievementType.Collect_Gold => GoldCollected,
        AchievementType.Spend_Gold => GoldSpent,
        AchievementType.Level_Counter => Level,
        AchievementType.Map_Won_Row_Counter => MapWinsInARow,
        AchievementType.Map_Participate_Counter => MapsParticipated,
        AchievementType.Map_Won_Counter => MapWins,
        AchievementType.Map_Died_Counter => MapDeaths,
        AchievementType.Kill_Counter => Kills,
        AchievementType.Item_Weight_Counter => ItemWeight,
        AchievementType.Inventory_Counter => InventoryItems,
        AchievementType.Items_Seen_Counter => ItemsSeen,
        AchievementType.Monsters_Seen_Counter => MonstersSeen,
        AchievementType.Online_Time_Counter => OnlineTime,
        AchievementType.Yer_Archer => YerArcher,
        _ => 0,
    };

    /// <summary>
    /// Copies every count from one object into another, so holders of <paramref name="to"/> see
    /// the new values.
    /// </summary>
    public static void CopyFromTo(AchievementStats from, AchievementStats to)
    {
        // Assigns each property onto the existing target instead of replacing the object. A
        // counter added to the class must also be copied here, or the target keeps its old value.
        to.Introduction = from.Introduction;
        to.TextMessages = from.TextMessages;
        to.Shouts = from.Shouts;
        to.GoldCollected = from.GoldCollected;
        to.GoldSpent = from.GoldSpent;
        to.Level = from.Level;
        to.MapWinsInARow = from.MapWinsInARow;
        to.MapsParticipated = from.MapsParticipated;
        to.MapWins = from.MapWins;
        to.MapDeaths = from.MapDeaths;
        to.Kills = from.Kills;
        to.ItemWeight = from.ItemWeight;
        to.InventoryItems = from.InventoryItems;
        to.ItemsSeen = from.ItemsSeen;
        to.MonstersSeen = from.MonstersSeen;
        to.OnlineTime = from.OnlineTime;
        to.YerArcher = from.YerArcher;
    }
}
