namespace Shared.Models;

public class UserGuildWar
{
}
