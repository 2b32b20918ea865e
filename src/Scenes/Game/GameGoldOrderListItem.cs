/*
 * Draws one row of the game gold order list: order date, gold amount, price, status, and Paid and
 * Cancel buttons. Setting Item redraws the row through UpdateDisplay, which picks the status
 * colour and which buttons are enabled from the order status. Either button opens an OK/Cancel
 * message box, and on confirm it queues a GameStorePaid or GameStoreCancel packet carrying the
 * order's id. Hovering over the row or its buttons tints the background unless CanUpdateColour is
 * off.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game;

public class GameGoldOrderListItem : DXControl, IDXListBoxItem<ClientGameGoldOrder>
{
    public GameScene Scene { get; }

    public ClientGameGoldOrder Item { get => field; set => SetProperty(ref field, value); }

    public bool Selected { get => field; set => SetProperty(ref field, value); }

    public DXLabelControl OrderDateLabel;
    public DXLabelControl OrderAmountLabel;
    public DXLabelControl OrderCostLabel;
    public DXLabelControl OrderStatusLabel;
    public DXButtonControl CancelButton;
    public DXButtonControl PaidButton;

    public GameGoldOrderListItem(DXControl parent, GameScene scene)
        : base(parent)
    {
        Scene = scene;

        // Two rows of 25-pixel controls: the top row holds the order, amount and price fields and
        // the Paid button, and the bottom row holds the status and Cancel.
        Height = 80;

        DXLabelControl orderLabel = new(this)
        {
            X = 20,
            Y = 10,
            Text = scene.Envir.Language[LanguageKey.Order],
            Height = 25,
            TextYPivot = 0.5F,
            TextYPercent = 0.5F,
            TextX = 5,
            IsInteractable = false
        };

        OrderDateLabel = new DXLabelControl(this)
        {
            X = orderLabel.Area.Right + 10,
            Y = orderLabel.Y,
            Height = orderLabel.Height,
            Width = 100,
            BackColour = Color.Black,
            BorderColour = Color.Gray,
            TextYPivot = 0.5F,
            TextYPercent = 0.5F,
            TextX = 5,
            IsInteractable = false
        };

        // Later labels copy their style from orderLabel or OrderDateLabel, then override text,
        // position and width.
        DXLabelControl amountLabel = new(this);
        amountLabel.CopyFrom(orderLabel);

        amountLabel.TranslationKey = LanguageKey.OrderQuantity;
        amountLabel.X = OrderDateLabel.Area.Right + 10;

        OrderAmountLabel = new DXLabelControl(this);
        OrderAmountLabel.CopyFrom(OrderDateLabel);
        OrderAmountLabel.X = amountLabel.Area.Right + 10;
        OrderAmountLabel.Width = 85;

        DXLabelControl costLabel = new(this);
        costLabel.CopyFrom(orderLabel);
        costLabel.TranslationKey = LanguageKey.OrderPrice;
        costLabel.X = OrderAmountLabel.Area.Right + 10;

        OrderCostLabel = new DXLabelControl(this);
        OrderCostLabel.CopyFrom(OrderDateLabel);
        OrderCostLabel.X = costLabel.Area.Right + 10;

        PaidButton = new DXButtonControl(this)
        {
            X = OrderCostLabel.Area.Right + 10,
            Y = OrderCostLabel.Y,
            Width = 100,
            Height = 25,
            LabelTranslationKey = LanguageKey.PaymentMade,
            Index = 13,
            Slice = new DXLibrary.Envir.DXSlice(10),
        };

        DXLabelControl statusLabel = new(this);
        statusLabel.CopyFrom(orderLabel);
        statusLabel.TranslationKey = LanguageKey.OrderStatus;
        // With XPivot 1 and X at the amount label's right edge, this label ends where the amount
        // label ends, so the status value below lines up with the amount value above.
        statusLabel.XPivot = 1;
        statusLabel.X = amountLabel.Area.Right;
        statusLabel.Y = orderLabel.Area.Bottom + 10;

        OrderStatusLabel = new DXLabelControl(this);
        OrderStatusLabel.CopyFrom(OrderDateLabel);
        OrderStatusLabel.X = statusLabel.Area.Right + 10;
        OrderStatusLabel.Y = statusLabel.Y;
        // Spans from the left edge of the amount value to the right edge of the cost value.
        OrderStatusLabel.Width = OrderCostLabel.Area.Right - OrderAmountLabel.Area.Left;

        // Keeps the copied size, style and X of PaidButton, and only its row changes.
        CancelButton = new DXButtonControl(this);
        CancelButton.CopyFrom(PaidButton);
        CancelButton.LabelTranslationKey = LanguageKey.Cancel;
        CancelButton.Y = OrderStatusLabel.Y;


        // Forwarding hover from the button keeps the row tinted while the mouse is over the
        // button.
        PaidButton.MouseEnter += (_, _) => OnMouseEnter();
        PaidButton.MouseLeave += (_, _) => OnMouseLeave();
        PaidButton.MouseClick += (_, _) =>
        {
            // The order is captured at click time, so the packet carries this order's id even if
            // Item changes before the user confirms.
            ClientGameGoldOrder item = Item;
            if (item == null)
                return;

            DXMessageBoxControl message = new(Scene, LanguageKey.GameGold, LanguageKey.OrderPaid, DXLibrary.Enums.DXMessageButton.OKCancel);
            // Fills the message with the gold item id, the order amount and the order cost.
            message.Message.TranslationParameters = [scene.Envir.GameGoldItemInfo.Id, item.OrderAmount, item.OrderCost];
            message.YesAction = () =>
            {
                scene.Envir.Enqueue(new GameStorePaid
                {
                    Id = item.Id
                });
            };
        };


        CancelButton.MouseEnter += (_, _) => OnMouseEnter();
        CancelButton.MouseLeave += (_, _) => OnMouseLeave();
        CancelButton.MouseClick += (_, _) =>
        {
            ClientGameGoldOrder item = Item;
            if (item == null)
                return;

            DXMessageBoxControl message = new(Scene, LanguageKey.GameGold, LanguageKey.OrderCancelConfirm, DXLibrary.Enums.DXMessageButton.OKCancel);
            message.Message.TranslationParameters = [scene.Envir.GameGoldItemInfo.Id, item.OrderAmount, item.OrderCost];
            message.YesAction = () =>
            {
                scene.Envir.Enqueue(new GameStoreCancel
                {
                    Id = item.Id
                });
            };
        };
    }

    public void UpdateDisplay()
    {
        if (Item == null) return;

        OrderDateLabel.Text = Item.OrderDate.ToShortDateString();

        // The amount is prefixed with an ITEM tag holding the gold item id; the amount uses
        // thousands separators and the cost two decimals.
        OrderAmountLabel.Text = $"<ITEM={Scene.Envir.GameGoldItemInfo.Id}> {Item.OrderAmount:n0}";
        OrderCostLabel.Text = $"£ {Item.OrderCost:n2}";

        OrderStatusLabel.Text = Scene.Envir.Language.GetEnumDescription(Item.Status);

        PaidButton.IsEnabled = Item.Status is OrderStatus.Pending or OrderStatus.NoPayment;
        CancelButton.IsEnabled = Item.Status is not (OrderStatus.Paid or OrderStatus.Cancelled) && Scene.GameGold >= Item.OrderAmount;


        // Every listed status sets both buttons itself, overriding the two assignments above; any
        // status not listed throws.
        switch (Item.Status)
        {
            case OrderStatus.Rejected: // Declined
            case OrderStatus.Cancelled: // Cancelled
                PaidButton.IsEnabled = false;
                CancelButton.IsEnabled = false;
                break;
            case OrderStatus.Paid: // Received
                PaidButton.IsEnabled = false;
                CancelButton.IsEnabled = false;
                OrderStatusLabel.FontColour = Color.Lime;
                break;
            case OrderStatus.Pending: // Pending
                PaidButton.IsEnabled = true;
                CancelButton.IsEnabled = true;
                OrderStatusLabel.FontColour = Color.Yellow;
                break;
            // An order that is awaiting confirmation, or has no payment, can be cancelled only if
            // the player holds at least its gold amount and it is the first such order in the
            // store window's list. So at most one of those orders offers Cancel at a time.
            case OrderStatus.Monitoring: // Confirmation
                PaidButton.IsEnabled = false;
                CancelButton.IsEnabled = Scene.GameGold >= Item.OrderAmount && Scene.GameStoreWindow.OrderList.Items.FirstOrDefault(x=> x.Status is OrderStatus.Monitoring or OrderStatus.NoPayment) == Item;
                OrderStatusLabel.FontColour = Color.Orange;
                break;
            case OrderStatus.NoPayment: // No payment
                PaidButton.IsEnabled = false;
                CancelButton.IsEnabled = Scene.GameGold >= Item.OrderAmount && Scene.GameStoreWindow.OrderList.Items.FirstOrDefault(x => x.Status is OrderStatus.Monitoring or OrderStatus.NoPayment) == Item;
                OrderStatusLabel.FontColour = Color.Red;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void UpdateColour()
    {
        // Without an item, or with colouring turned off, the row stays untinted.
        if (Item == null || !CanUpdateColour)
        {
            BackColour = Color.Empty;
            return;
        }

        // Checking descendants as well keeps the tint while the mouse is over a child label or
        // button.
        if (Manager.MouseControl == this || IsParentOf(Manager.MouseControl))
            BackColour = Color.FromArgb(64, 32, 32);
        else
            BackColour = Color.Empty;
    }

    /// <summary>
    /// Each hover and focus change recomputes the tint.
    /// </summary>
    public override void OnMouseEnter()
    {
        base.OnMouseEnter();
        UpdateColour();
    }

    public override void OnMouseLeave()
    {
        base.OnMouseLeave();
        UpdateColour();
    }

    public override void OnFocus()
    {
        base.OnFocus();
        UpdateColour();
    }

    public override void OnLostFocus()
    {
        base.OnLostFocus();
        UpdateColour();
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            // The row is redrawn whenever a new order is assigned.
            case nameof(Item):
                UpdateDisplay();
                break;
        }
    }

    /// <summary>
    /// Set to false to keep the row untinted whatever the hover state.
    /// </summary>
    public bool CanUpdateColour { get; set; } = true;
}
