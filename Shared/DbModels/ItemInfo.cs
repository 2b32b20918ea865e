namespace Shared.DbModels;

public class ItemInfo : DbObject
{
}
