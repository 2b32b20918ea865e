/*
 * Actions on a marker list item; None (0) means no action.
 */
namespace Game.Enums
{
    public enum MarkerListItemAction
    {
        None = 0,
        BuyItem = 1,
        CancelSellOrder = 2,
        CancelBuyOrder = 3
    }
}
