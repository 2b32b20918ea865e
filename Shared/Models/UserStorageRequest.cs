namespace Shared.Models;

public class UserStorageRequest
{
}
