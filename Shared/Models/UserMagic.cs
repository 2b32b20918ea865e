namespace Shared.Models;

public class UserMagic
{
}
