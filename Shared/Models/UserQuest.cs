namespace Shared.Models;

public class UserQuest
{
}
