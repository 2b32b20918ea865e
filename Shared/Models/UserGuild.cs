namespace Shared.Models;

public class UserGuild
{
}
