namespace Shared.DbModels;

public class MagicInfo : DbObject
{
}
