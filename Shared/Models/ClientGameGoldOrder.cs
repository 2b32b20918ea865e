namespace Shared.Models;

public class ClientGameGoldOrder
{
}
