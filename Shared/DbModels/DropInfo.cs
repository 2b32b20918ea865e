namespace Shared.DbModels;

public class DropInfo : DbObject
{
}
