namespace Shared.DbModels;

public class NPCRespawnInfo : DbObject
{
}
