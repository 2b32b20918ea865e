namespace Shared.DbModels;

public class QuestInfo : DbObject
{
}
