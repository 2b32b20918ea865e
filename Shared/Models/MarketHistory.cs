namespace Shared.Models;

public class MarketHistory
{
}
