namespace Shared.DbModels;

public class MapInfo : DbObject
{
}
