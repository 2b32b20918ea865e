namespace Shared.DbModels;

public class GameStoreInfo : DbObject
{
}
