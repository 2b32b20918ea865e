namespace Shared.DbModels;

public class CollectionInfo : DbObject
{
}
