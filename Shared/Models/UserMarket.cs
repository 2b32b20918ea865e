namespace Shared.Models;

public class UserMarket
{
}
