namespace Shared.Models;

public class ClientSale
{
}
