namespace Shared.DbModels;

public class CraftInfo : DbObject
{
}
