/*
 * List the kinds of achievement an AchievementInfo row can have, numbered by position from
 * Introduction at 0.
 */
namespace Shared.Enums;

public enum AchievementType
{
    Introduction,
    Text_Message_Counter,
    Shout_Counter,
    Collect_Gold,
    Spend_Gold,
    Level_Counter,
    Map_Won_Row_Counter,
    Map_Participate_Counter,
    Map_Won_Counter,
    Map_Died_Counter,
    Kill_Counter,
    Item_Weight_Counter,
    Inventory_Counter,
    Items_Seen_Counter,
    Monsters_Seen_Counter,
    Online_Time_Counter,
    Yer_Archer,
}
