namespace Shared.Models;

public class UserMail
{
}
