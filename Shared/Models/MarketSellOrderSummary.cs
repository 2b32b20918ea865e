namespace Shared.Models;

public class MarketSellOrderSummary
{
}
