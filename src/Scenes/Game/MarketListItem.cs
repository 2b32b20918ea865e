/*
 * Shows one market entry as a list row: its item, name, price, quantity and, for some rows, time
 * to expiry. While Item is null the row shows only a loading label, and if visible it asks the
 * market window to refresh. ClickAction, set by the owner, chooses the tint, whether expiry is
 * shown, and what a click does. A click opens a modal amount dialog, and confirming that dialog
 * enqueues a network message to buy, fill a pre-order, or cancel a sell or buy order. As with the
 * history row, Process redraws the row at most once a second and property changes redraw it at
 * once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using Game.Enums;
using Shared;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game;

public class MarketListItem : DXControl, IDXListBoxItem<UserMarket>
{
    private UserMarket _item;
    public UserMarket Item
    {
        get => _item;
        set => SetProperty(ref _item, value);
    }

    private bool _selected;
    public bool Selected
    {
        get => _selected;
        set => SetProperty(ref _selected, value);
    }

    public GameScene Scene { get; }

    public ItemGridControl ItemGrid;
    public DXLabelControl NameBox;
    public DXLabelControl AmountBox;
    public DXLabelControl PriceBox;
    public DXLabelControl ExpiryBox;

    public DXLabelControl LoadingLabel;

    public DXLabelControl PriceLabel;
    public DXLabelControl AmountLabel;
    public DXLabelControl ExpiryLabel;

    /// <summary>
    /// Earliest game time at which Process may redraw the row; the default value allows an
    /// immediate first redraw.
    /// </summary>
    public DateTime UpdateTime;
    /// <summary>
    /// Chooses the click behaviour and the tint; any value outside the three handled cases gives no
    /// click action and an empty background.
    /// </summary>
    public MarkerListItemAction ClickAction;
    public bool CanUpdateColour { get; set; } = true;

    public MarketListItem(DXControl parent, GameScene scene)
        : base(parent)
    {
        Scene = scene;

        Height = 50;

        LoadingLabel = new DXLabelControl(this)
                       {
                           IsInteractable = false,
                           TranslationKey = LanguageKey.Loading,
                           FontColour = Color.Yellow,
                           YPivot = .5F,
                           YPercent = .5F,
                           XPivot = .5F,
                           XPercent = .5F,
                       };

        ItemGrid = new ItemGridControl(this, scene)
                    {
                        X = 10,
                        YPercent = .5F,
                        YPivot = .5F,
                        GridType = GridType.None,
                        GridWidth = 1,
                        GridHeight = 1,
                        GridLength = 1,
                        ReadOnly = true
                    };
        ItemGrid.ScrollBar.IsVisible = false;
        // The cell's own amount text is hidden because AmountBox already shows the quantity.
        ItemGrid[0].AmountLabel.IsVisible = false;

        NameBox = new DXLabelControl(this)
                  {
                      X = ItemGrid.Area.Right + 5,
                      Height = 25,
                      YPercent = .5F,
                      YPivot = .5F,
                      FontColour = Color.White,
                      IsInteractable = false,
                      Width = 165,
                      TextYPivot = .5F,
                      TextYPercent = .5F
                  };

        PriceLabel = new DXLabelControl(this)
                        {
                            X = NameBox.Area.Right + 10,
                            Y = NameBox.Y,
                            YPercent = .5F,
                            YPivot = .5F,
                            IsInteractable = false,
                            TranslationKey = LanguageKey.Price
                        };

        PriceBox = new DXLabelControl(this);
        // PriceBox copies NameBox's style and then takes its own X and Width, so each box and
        // label in the chain depends on the previous control's final Area.
        PriceBox.CopyFrom(NameBox);
        PriceBox.X = PriceLabel.Area.Right + 5;
        PriceBox.Width = 85;

        AmountLabel = new DXLabelControl(this);
        AmountLabel.CopyFrom(PriceLabel);
        AmountLabel.X = PriceBox.Area.Right + 10;
        AmountLabel.TranslationKey = LanguageKey.Quantity;

        AmountBox = new DXLabelControl(this);
        AmountBox.CopyFrom(PriceBox);
        AmountBox.X = AmountLabel.Area.Right + 5;
        AmountBox.Width = 50;

        ExpiryLabel = new DXLabelControl(this);
        ExpiryLabel.CopyFrom(AmountLabel);
        ExpiryLabel.X = AmountBox.Area.Right + 10;
        ExpiryLabel.TranslationKey = LanguageKey.Expiry;

        // ExpiryBox copies AmountBox and is the rightmost control in the row.
        ExpiryBox = new DXLabelControl(this);
        ExpiryBox.CopyFrom(AmountBox);
        ExpiryBox.X = ExpiryLabel.Area.Right + 5;
        ExpiryBox.Width = 69;

        // A new row is shown empty (loading) until its entry arrives; an empty entry raises no change.
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        if (Item == null)
        {
            // An empty row that is on screen sets the market window's NeedUpdate flag; hidden
            // empty rows request nothing.
            if (IsVisible)
                Scene.MarketWindow.NeedUpdate = true;


            // Only the loading label is shown; every data control is hidden so stale text from a
            // previous entry cannot appear.
            LoadingLabel.IsVisible = true;
            ItemGrid.IsVisible = false;
            NameBox.IsVisible = false;
            PriceLabel.IsVisible = false;
            PriceBox.IsVisible = false;
            AmountLabel.IsVisible = false;
            AmountBox.IsVisible = false;
            ExpiryLabel.IsVisible = false;
            ExpiryBox.IsVisible = false;
            return;
        }

        LoadingLabel.IsVisible = false;
        ItemGrid.IsVisible = true;
        NameBox.IsVisible = true;
        PriceLabel.IsVisible = true;
        PriceBox.IsVisible = true;
        AmountLabel.IsVisible = true;
        AmountBox.IsVisible = true;
        // Rows used for buying hide expiry; rows used for cancelling orders show it.
        ExpiryLabel.IsVisible = ClickAction != MarkerListItemAction.BuyItem;
        ExpiryBox.IsVisible = ClickAction != MarkerListItemAction.BuyItem;

        NameBox.Text = Scene.Envir.Language.GetName(Item.Item.Info);
        PriceBox.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {Item.Price:n0}";
        AmountBox.Text = $"{Item.Item.Amount:n0}";
        // A future expiry shows the remaining time, with null falling back to an empty string; a
        // past expiry shows red "Expired" text. For example, an expiry two hours ahead shows that
        // span, while one a minute ago shows Expired.
        ExpiryBox.Text = Item.ExpiryDate >= Scene.Envir.ServerTime 
                             ? Functions.GetString(Item.ExpiryDate - Scene.Envir.ServerTime, false, false, false) ?? ""
                             : "<C=RED>Expired";

        ItemGrid.Items.Clear();
        // The grid holds the entry's own UserItem object, so its amount is the one shown in
        // AmountBox.
        ItemGrid.Items.Add(Item.Item);

        ItemGrid.UpdateDisplay();
    }
    private void UpdateColour()
    {
        if (Item == null || !CanUpdateColour)
        {
            BackColour = Color.Empty;
            return;
        }
        // Hover takes priority over ClickAction and uses the same dark red for every action;
        // Selected plays no part in this row's tint.
        if (Manager.MouseControl == this)
        {
            BackColour = Color.FromArgb(64, 32, 32);
            return;
        }
        // Cancel-buy rows are cyan and cancel-sell rows are pink. Buy rows switch colour with the
        // window's PreOrders mode: pink in pre-order mode and cyan otherwise.
        BackColour = ClickAction switch
        {
            MarkerListItemAction.CancelBuyOrder => Color.FromArgb(25, Color.Cyan),
            MarkerListItemAction.CancelSellOrder => Color.FromArgb(25, Color.HotPink),
            MarkerListItemAction.BuyItem => Scene.MarketWindow.PreOrders
                                                ? Color.FromArgb(25, Color.HotPink)
                                                : Color.FromArgb(25, Color.Cyan),
            _ => Color.Empty
        };


    }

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

    public override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);

        // Loading rows ignore clicks.
        if (Item == null) return;

        switch (ClickAction)
        {
            case MarkerListItemAction.BuyItem:

                if (!Scene.MarketWindow.PreOrders)
                {
                    // The buyer may choose from 1 up to the listed quantity at the listed unit
                    // price.
                    BuyItemAmountWindow buyBox = new BuyItemAmountWindow(Scene, Item.Item, Scene.Envir.GoldItemInfo, Item.Price, 1, Item.Item.Amount) { Modal = true };
                    buyBox.ConfirmButton.MouseClick += (_, _) =>
                    {
                        // Nothing is sent until confirm is pressed, and the chosen amount is read
                        // from the dialog at that moment.
                        Scene.Envir.Enqueue(new Shared.Network.Game.MarketFillSellOrder
                        {
                            Id = Item.Id,
                            Amount = buyBox.Amount
                        });
                    };
                    // Returning here keeps the pre-order branch from running for a normal
                    // purchase.
                    return;
                }

                // In pre-order mode the player sells their own matching items into the order, so a
                // source stack must be found first.
                if (Scene.MarketWindow.PreOrders)
                {
                    UserItem bestItem = null;

                    // The inventory is searched only while in a safe zone; otherwise only storage
                    // can supply the stack.
                    if (Scene.AutoTown.InSafeZone())
                        bestItem = Scene.InventoryWindow.GetMarketItem(Item.Item);

                    // Storage is checked when the inventory has no match or has fewer than the
                    // order asks for.
                    if (bestItem == null || bestItem.Amount < Item.Item.Amount)
                    {
                        UserItem storageItem = Scene.StorageWindow.GetMarketItem(Item.Item);

                        if (storageItem != null)
                        {
                            // Between the two sources, the stack with the larger amount is kept,
                            // e.g. an inventory stack of 3 and a storage stack of 5 gives 5.
                            if (bestItem == null || storageItem.Amount > bestItem.Amount)
                                bestItem = storageItem;
                        }
                    }

                    // If neither source has a matching stack, no dialog opens and nothing is sent.
                    if (bestItem != null)
                    {
                        // The maximum is the smaller of the stack and the order: for example, a
                        // stack of 5 against an order for 8 allows up to 5. The confirm button is
                        // relabelled with the sold text.
                        BuyItemAmountWindow buyBox = new BuyItemAmountWindow(Scene, Item.Item, Scene.Envir.GoldItemInfo,
                                                                             Item.Price, 1,
                                                                             Math.Min(bestItem.Amount, Item.Item.Amount))
                                                     {
                                                         ConfirmButton =
                                                         {
                                                             LabelTranslationKey =
                                                                 LanguageKey.MarketSold
                                                         },
                                                         Modal = true
                                                     };
                        buyBox.ConfirmButton.MouseClick += (_, _) =>
                        {
                            // The message names the exact stack by grid and item Id, so the items
                            // are taken from the stack that was chosen here.
                            Scene.Envir.Enqueue(new Shared.Network.Game.MarketFillPreOrder
                            {
                                Id = Item.Id,
                                Amount = buyBox.Amount,
                                Grid = bestItem.Grid,
                                ItemId = bestItem.Id
                            });
                        };
                    }
                }
                break;
            case MarkerListItemAction.CancelSellOrder:
                {
                    // Lets the player cancel part or all of a sell order, from 1 up to the
                    // remaining quantity.
                    ItemAmountWindow cancelSBox = new ItemAmountWindow(Scene, Item.Item, LanguageKey.MarketRemainingOperations, 1, Item.Item.Amount) { Modal = true };
                    cancelSBox.ConfirmButton.MouseClick += (_, _) =>
                    {
                        Scene.Envir.Enqueue(new Shared.Network.Game.MarketCancelSellOrder
                        {
                            Id = Item.Id,
                            Amount = cancelSBox.Amount
                        });
                    };
                }
                break;
            case MarkerListItemAction.CancelBuyOrder:
                {
                    // Same range as the sell case, but the confirm sends a buy-order cancellation.
                    ItemAmountWindow cancelBBox = new ItemAmountWindow(Scene, Item.Item, LanguageKey.MarketRemainingOperations, 1, Item.Item.Amount) { Modal = true };
                    cancelBBox.ConfirmButton.MouseClick += (_, _) =>
                    {
                        Scene.Envir.Enqueue(new Shared.Network.Game.MarketCancelBuyOrder
                        {
                            Id = Item.Id,
                            Amount = cancelBBox.Amount
                        });
                    };
                }
                break;
            default:
                break;
        }
    }

    public override void Process()
    {
        base.Process();

        if (!IsVisible) return;

        if (Item == null) return;

        // Redraws once per second so the expiry countdown moves and a listing can flip to Expired
        // while it is on screen.
        if (Manager.GameTime < UpdateTime) return;

        UpdateDisplay();
        UpdateTime = Manager.GameTime.AddSeconds(1);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            // Assigning an entry, including null, redraws the row and recomputes the tint; a
            // selection change only reruns the tint.
            case "Item":
                UpdateDisplay();
                UpdateColour();
                break;
            case "Selected":
                UpdateColour();
                break;
        }
    }
}
