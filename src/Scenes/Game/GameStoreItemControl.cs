/*
 * Shows one game store listing as a 150x170 panel with the item name, a single display-only grid
 * cell holding the item, its remaining stock and its price in its currency. Assigning Item runs
 * UpdateDisplay through OnPropertyChanged. UpdateDisplay rebuilds the cell, hides the panel when
 * the listing lacks an item or currency, and scales amounts or prices by the scene's exchange rate
 * for swaps between gold and game gold. Mouse and focus events on the panel or its cell rerun
 * UpdateColour for the highlight. A click works out how many units the player can afford, then
 * opens an amount window whose confirm button queues a purchase request.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using System;
using System.Drawing;
using System.Windows.Forms;
using Shared;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Enabled state and colours are recomputed on every display refresh and pointer or focus
    /// change. A disabled panel stays visible but greyed, and OnMouseClick ignores it.
    /// </summary>
    public class GameStoreItemControl : DXControl
    {
        public GameScene Scene { get; }

        public Shared.DbModels.GameStoreInfo Item
        {
            get => _Item;
            // SetProperty raises the change that OnPropertyChanged turns into a full
            // UpdateDisplay, so assigning a listing is enough to redraw the panel.
            set => SetProperty(ref _Item, value, nameof(Item));
        }
        private Shared.DbModels.GameStoreInfo _Item;

        public ItemGridControl Grid;
        public DXLabelControl NameLabel { get; set; }
        public DXLabelControl StockLabel { get; set; }
        public DXLabelControl CostLabel { get; set; }

        public GameStoreItemControl(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Width = 150;
            Height = 170;
            BorderColour = Color.Gray;

            NameLabel = new DXLabelControl(this)
            {
                Y = 10,
                XPercent = .5F,
                XPivot = .5F,
                MaxWidth = Width - 10,
                TextXPercent = .5F,
                TextXPivot = .5F,
                IsInteractable = false,
                FontColour = Color.Yellow,
            };

            // One-slot grid 55 pixels from the top. The lines below hide its scroll bar and make
            // it list-mode, pass-through and read-only, so it only renders the listed item.
            Grid = new ItemGridControl(this, scene)
            {
                Y = 55,
                XPivot = .5F,
                XPercent = .5F,
                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1,
            };
            Grid.ScrollBar.IsVisible = false;
            Grid.ListMode = true;
            Grid.PassThrough = true;
            Grid.ReadOnly = true;



            // StockLabel sits 10 pixels below the grid. CostLabel copies its styling and is then
            // moved 5 pixels below it.
            StockLabel = new DXLabelControl(this)
            {
                Y = Grid.Area.Bottom + 10,
                XPercent = .5F,
                XPivot = .5F,
                Width = 110,
                Height = 25,
                BorderColour = Color.Gray,
                BackColour = Color.Black,
                TextXPercent = .5F,
                TextXPivot = .5F,
                TextYPercent = .5F,
                TextYPivot = .5F,
                IsInteractable = false,
            };

            CostLabel = new DXLabelControl(this);
            CostLabel.CopyFrom(StockLabel);
            CostLabel.Y = StockLabel.Area.Bottom + 5;

            // The cell's pointer events are forwarded to the panel, so hovering or clicking the
            // item picture highlights and buys just as the panel itself does.
            Grid.Cells[0].MouseEnter += (_, _) => OnMouseEnter();
            Grid.Cells[0].MouseLeave += (_, _) => OnMouseLeave();
            Grid.Cells[0].MouseClick += (_, e) => OnMouseClick(e);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Item):
                    UpdateDisplay();
                    break;
            }
        }

        public void UpdateDisplay()
        {
            // The cell is cleared first so that a panel hidden by the check below never keeps the
            // previous listing's item.
            Grid.Items.Clear();

            // A listing with no item or no currency makes the panel invisible instead of drawing
            // it blank.
            if (Item?.Item == null || Item.Currency == null)
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;
            NameLabel.Text = Scene.Envir.Language.GetName(Item.Item);

            // Items whose effect is not GameGold are flagged as store items and bound.
            UserItem uItem = new UserItem(Item)
            {
                Slot = 0,
                IsGameStore = Item.Item.Effect != ItemEffect.GameGold,
                IsBound = Item.Item.Effect != ItemEffect.GameGold
            };

            // When gold is sold for game gold, the amount shown is scaled by the exchange rate,
            // with a floor of 0.1. For example, 1000 gold at rate 1.5 shows 1500, and at rate 0.05
            // the floor gives 100.
            if (Item.Item == Scene.Envir.GoldItemInfo && Item.Currency == Scene.Envir.GameGoldItemInfo)
            {
                uItem.Amount = (int)((decimal)Item.Amount * Math.Max(.1M, Scene.ExchangeRate));
            }

            Grid.Items.Add(uItem);
            Grid.UpdateDisplay();

            // GameGold-effect listings are enabled only while the store window's Balance is
            // exactly zero. Any outstanding or verifying charge greys them out.
            IsEnabled = Item.Item.Effect != ItemEffect.GameGold || Scene.GameStoreWindow.Balance == decimal.Zero;
            // Remaining stock is Stock minus the units sold in the current sale, for example 10 -
            // 3 = 7. With no sale the sold count is 0.
            int stock = Item.Stock - (Item.Sale?.PurchaseCount ?? 0);

            // Unlimited listings show ∞ in lime. Limited ones show the number, lime when above
            // zero and red at zero or below.
            Color colour = Item.Restock == RestockType.Unlimited || stock > 0 ? Color.Lime : Color.Red;
            StockLabel.Text = $"{Scene.Envir.Language[LanguageKey.Stock]} <C={colour.ToArgb()}>{(Item.Restock == RestockType.Unlimited ? "∞" : (object)stock)}</C>";

            long cost = Item.Price;

            // Game gold bought with gold costs Price times the rate, with the same 0.1 floor. For
            // example, price 200 at rate 2 costs 400. The int cast drops any fraction.
            if (Item.Item == Scene.Envir.GameGoldItemInfo && Item.Currency == Scene.Envir.GoldItemInfo)
            {
                cost = (int)((decimal)Item.Price * Math.Max(.1M, Scene.ExchangeRate));
            }

            // The cost turns red when the inventory does not hold that much of the currency.
            colour = Scene.InventoryWindow.HasItem(Item.Currency, cost) ? Color.White : Color.Red;
            CostLabel.Text = $"<ITEM={Item.Currency?.Id ?? -1L}> <C={colour.ToArgb()}>{cost:#,##0}</C>";

            UpdateColour();
        }

        private void UpdateColour()
        {
            // An empty or disabled panel gets grey text and no background, whatever the pointer or
            // focus state.
            if (Item == null || !IsEnabled)
            {
                NameLabel.FontColour = Color.Gray;
                BackColour = Color.Empty;
                return;
            }

            NameLabel.FontColour = Color.Yellow;

            // Focus gives the darker highlight. Hovering the panel or any child, such as the grid
            // cell, gives the lighter one.
            if (Manager.FocusControl == this)
                BackColour = Color.FromArgb(96, 48, 48);
            else if (Manager.MouseControl == this || IsParentOf(Manager.MouseControl))
                BackColour = Color.FromArgb(64, 32, 32);
            else
                BackColour = Color.Empty;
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

            if (Item == null || !IsEnabled)
                return;

            Shared.DbModels.GameStoreInfo selected = Item;

            // The count starts as the stack size capped at 20, and a stack size of 0 falls back to
            // 50. Limited listings are then capped by their remaining stock.
            int count = Math.Min(selected.Item.StackSize, 20);

            if (count == 0)
                count = 50;

            if (selected.Restock != RestockType.Unlimited)
                count = Math.Min(count, selected.Stock - (selected.Sale?.PurchaseCount ?? 0));

            if (selected.Item == Scene.Envir.GameGoldItemInfo && selected.Currency == Scene.Envir.GoldItemInfo)
            {
                int cost = 0;
                decimal exchangeRate = Scene.ExchangeRate;
                for (int i = 0; i < count; i++)
                {
                    cost += (int)((decimal)selected.Price * Math.Max(.1M, exchangeRate));
                    // Each further unit is priced at a rate 0.001 higher, and the count stops at
                    // the first unit the held gold cannot cover. Example: price 100, rate 1.0, 250
                    // gold. Units add 100, then 100 (100.1 truncated), then 100 (100.2), so the
                    // third unit brings the cost to 300 and count becomes 2.
                    exchangeRate += .001M;
                    if (Scene.InventoryWindow.GetAmount(selected.Currency) < cost)
                    {
                        count = i;
                        break;
                    }
                }
            }
            else
            {
                // Other listings keep the lower of the count and how many units the held currency
                // covers at the flat price.
                count = (int)Math.Min(count, Scene.InventoryWindow.GetAmount(selected.Currency) / selected.Price);
            }

            // With no stock left or nothing affordable, no amount window opens.
            if (count <= 0)
                return;

            // The listing is held in selected, so the confirm handler buys the entry that was
            // clicked even if the panel's Item changes later. Math.Min(1, count) is 1 here, since
            // count is positive.
            BuyItemAmountWindow amountBox = new BuyItemAmountWindow(Scene, new UserItem(selected.Item) { Amount = selected.Amount }, selected.Currency, selected.Price, Math.Min(1, count), count);

            amountBox.ConfirmButton.MouseClick += (_, _) =>
            {
                // A zero amount sends nothing. The request carries the scene's exchange rate as it
                // stands when confirm is clicked, not when the window opened.
                if (amountBox.Amount > 0)
                    Scene.Envir.Enqueue(new Shared.Network.Game.GameStoreBuy
                    {
                        Id = selected.Id,
                        Amount = amountBox.Amount,
                        ExchangeRate = Scene.ExchangeRate
                    });
            };
        }
    }
}
