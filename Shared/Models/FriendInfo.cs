namespace Shared.Models;

public class FriendInfo
{
}
