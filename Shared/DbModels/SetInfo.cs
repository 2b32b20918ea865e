namespace Shared.DbModels;

public class SetInfo : DbObject
{
}
