namespace Shared.DbModels;

public class AchievementInfo : DbObject
{
}
