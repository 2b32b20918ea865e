namespace Shared.DbModels;

public class QuestRewardInfo : DbObject
{
}
