namespace Shared.Models;

public class UserItem
{
}
