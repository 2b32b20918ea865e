namespace Shared.DbModels;

public class CollectionTargetInfo : DbObject
{
}
