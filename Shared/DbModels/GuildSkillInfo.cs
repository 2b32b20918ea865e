namespace Shared.DbModels;

public class GuildSkillInfo : DbObject
{
}
