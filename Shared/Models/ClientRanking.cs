namespace Shared.Models;

public class ClientRanking
{
}
