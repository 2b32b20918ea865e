namespace Shared.Models;

public class UserGuildMember
{
}
