namespace Shared.DbModels;

public class MonsterInfo : DbObject
{
}
