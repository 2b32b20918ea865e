namespace Shared.DbModels;

public class SafeZoneInfo : DbObject
{
}
