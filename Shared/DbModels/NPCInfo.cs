namespace Shared.DbModels;

public class NPCInfo : DbObject
{
}
