namespace Shared.Models;

public class UserHuntingLog
{
}
