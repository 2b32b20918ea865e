namespace Shared.DbModels;

public class MovementInfo : DbObject
{
}
