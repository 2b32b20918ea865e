namespace Shared.Models;

public class ClientPet
{
}
