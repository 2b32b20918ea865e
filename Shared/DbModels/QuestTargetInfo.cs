namespace Shared.DbModels;

public class QuestTargetInfo : DbObject
{
}
