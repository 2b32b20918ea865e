namespace Shared.Models;

public class MarketPreOrderSummary
{
}
