/*
 * Lets the player list an item on the market. A one-cell grid holds the chosen item. When its item
 * changes, the four market figures show a calculating text and a MarketSellOrderSummary request is
 * queued; when the cell empties they reset to "-". Edits to amount or price recompute the tax and
 * net total. Register finds the item in inventory, then storage, queues a MarketPlaceSellOrder
 * with that item's grid, and empties the cell. Showing the window also opens the inventory centred
 * at the top with this window below it, and hiding it closes the inventory and moves it back to
 * 0,0.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.ComponentModel;
using System.Drawing;

namespace Game.Scenes.Game
{
    public class MarketSellOrderWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        /// <summary>
        /// One-cell grid. Its cell's Item drives both the summary request and the Register action.
        /// </summary>
        public ItemGridControl SelectedItemGrid { get; set; }

        public DXLabelControl LastSoldBox { get; set; }

        public DXLabelControl BuyOrderCountBox { get; set; }

        public DXLabelControl BuyBestPriceBox { get; set; }

        public DXLabelControl CheapestListingBox { get; set; }

        /// <summary>
        /// Bounded 1 to 1000 at creation. UpdateDisplay later caps it at the stack size, and
        /// ClearSelection resets the cap to 1.
        /// </summary>
        public DXNumberBox<int> SellAmountBox { get; set; }

        /// <summary>
        /// The upper bound of 1,000,000,000 fits in an int, so the (int) cast when registering
        /// keeps the value whole.
        /// </summary>
        public DXNumberBox<long> SellPriceBox { get; set; }

        public DXLabelControl TaxBox { get; set; }

        public DXLabelControl SellTotalBox { get; set; }

        public DXButtonControl RegisterButton { get; set; }

        #endregion;

        public MarketSellOrderWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            Title.TranslationKey = LanguageKey.MarketSellOrderButtonY;

            Footer.IsVisible = false;
            IsVisible = false;

            YPivot = 0;
            YPercent = 0;

            DXControl column1 = new DXControl(ClientArea)
            {
                X = 10,
                Y = 10,
                Width = 340,
            };

            DXControl column2 = new DXControl(ClientArea);
            // column2 takes column1's geometry, then sits 10 px to its right: X = 10 + 340 + 10 =
            // 360.
            column2.CopyFrom(column1);
            column2.X = column1.Area.Right + 10;

            DXLabelControl itemLabel = new DXLabelControl(column1)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                FontSize = 20F,
                FontColour = Color.Cornsilk,
                FontStyle = FontStyle.Bold,
                TranslationKey = LanguageKey.ItemLabel
            };

            SelectedItemGrid = new ItemGridControl(column1, scene)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = itemLabel.Area.Bottom + 10,
                GridType = GridType.Market,
                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1
            };
            SelectedItemGrid.ScrollBar.IsVisible = false;
            SelectedItemGrid.LinkedGrid = true;

            // The cell shows no stack count; the amount being sold comes from SellAmountBox
            // instead.
            SelectedItemGrid[0].AmountLabel.IsVisible = false;

            // XPivot 1 anchors the label's right edge, so it ends 5 px left of the grid's left
            // edge. Each value box then starts 5 px right of its label.
            DXLabelControl lastSoldLabel = new DXLabelControl(column1)
            {
                X = SelectedItemGrid.Area.X - 5,
                XPivot = 1,
                Y = SelectedItemGrid.Area.Bottom + 20,
                Height = 25,
                TextXPercent = 1,
                TextXPivot = 1,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                TranslationKey = LanguageKey.LastSold,
                FontColour = Color.Cornsilk
            };

            LastSoldBox = new DXLabelControl(column1)
            {
                X = lastSoldLabel.Area.Right + 5,
                Y = lastSoldLabel.Area.Y,
                Height = lastSoldLabel.Height,
                Width = 100,
                BackColour = Color.Black,
                BorderColour = Color.Gray,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
            };

            DXLabelControl buyOrdersCountLabel = new DXLabelControl(column1);
            // Each following row copies the row above, then sets its own text and moves 10 px
            // below the previous label.
            buyOrdersCountLabel.CopyFrom(lastSoldLabel);
            buyOrdersCountLabel.Text = "Total Pre Orders";
            buyOrdersCountLabel.Y = lastSoldLabel.Area.Bottom + 10;

            BuyOrderCountBox = new DXLabelControl(column1);
            BuyOrderCountBox.CopyFrom(LastSoldBox);
            BuyOrderCountBox.Y = buyOrdersCountLabel.Y;

            DXLabelControl buyOrderBestPriceLabel = new DXLabelControl(column1);
            buyOrderBestPriceLabel.CopyFrom(buyOrdersCountLabel);
            buyOrderBestPriceLabel.Text = "Highest Pre Order Price";
            buyOrderBestPriceLabel.Y = buyOrdersCountLabel.Area.Bottom + 10;

            BuyBestPriceBox = new DXLabelControl(column1);
            BuyBestPriceBox.CopyFrom(BuyOrderCountBox);
            BuyBestPriceBox.Y = buyOrderBestPriceLabel.Y;

            DXLabelControl cheapestListingLabel = new DXLabelControl(column1);
            cheapestListingLabel.CopyFrom(buyOrderBestPriceLabel);
            cheapestListingLabel.Text = "Lowest Sell Order Price";
            cheapestListingLabel.Y = buyOrderBestPriceLabel.Area.Bottom + 10;

            CheapestListingBox = new DXLabelControl(column1);
            CheapestListingBox.CopyFrom(BuyBestPriceBox);
            CheapestListingBox.Y = cheapestListingLabel.Y;

            DXLabelControl sellAmountLabel = new DXLabelControl(column2);
            sellAmountLabel.CopyFrom(lastSoldLabel);
            // The copy keeps lastSoldLabel's Y in column1, so Y is reset to 10 to start column2 at
            // the top.
            sellAmountLabel.Y = 10;
            sellAmountLabel.TranslationKey = LanguageKey.SellAmountLabel;

            SellAmountBox = new DXNumberBox<int>(column2, 1, 1000)
            {
                X = sellAmountLabel.Area.Right + 5,
                Y = sellAmountLabel.Area.Y,
                Height = lastSoldLabel.Height,
                Width = 100
            };

            DXLabelControl sellPriceLabel = new DXLabelControl(column2);
            sellPriceLabel.CopyFrom(sellAmountLabel);
            sellPriceLabel.TranslationKey = LanguageKey.SellPriceLabel;
            sellPriceLabel.Y = sellAmountLabel.Area.Bottom + 10;

            SellPriceBox = new DXNumberBox<long>(column2, 1, 1000000000);
            SellPriceBox.CopyFrom(SellAmountBox);
            SellPriceBox.Y = sellPriceLabel.Y;

            DXLabelControl taxLabel = new DXLabelControl(column2);
            taxLabel.CopyFrom(sellPriceLabel);
            taxLabel.TranslationKey = LanguageKey.TaxLabel;
            taxLabel.Y = sellPriceLabel.Area.Bottom + 20;

            TaxBox = new DXLabelControl(column2);
            // The tax label copies the price box's geometry so the values line up. Text centring
            // is set explicitly below.
            TaxBox.CopyFrom(SellPriceBox);
            TaxBox.Y = taxLabel.Y;
            TaxBox.TextYPercent = 0.5F;
            TaxBox.TextYPivot = 0.5F;

            DXLabelControl totalLabel = new DXLabelControl(column2);
            totalLabel.CopyFrom(taxLabel);
            totalLabel.TranslationKey = LanguageKey.TotalLabel;
            // After CopyFrom(taxLabel), this label's Area.Bottom is still the tax row's bottom, so
            // the total row lands 10 px under the tax row.
            totalLabel.Y = totalLabel.Area.Bottom + 10;

            SellTotalBox = new DXLabelControl(column2);
            SellTotalBox.CopyFrom(TaxBox);
            SellTotalBox.Y = totalLabel.Y;

            RegisterButton = new DXButtonControl(column2)
            {
                X = SellTotalBox.Area.X,
                Y = SellTotalBox.Area.Bottom + 20,
                Width = 100,
                Height = 25,
                Index = 13,
                Slice = new DXSlice(10),
                LabelTranslationKey = LanguageKey.Register
            };

            // Heights are computed only after every child is placed, because AutoSetHeight sizes
            // each column to what it holds.
            column1.AutoSetHeight();
            column2.AutoSetHeight();

            // Reacts only to the cell's Item changing. Other property notifications from the cell
            // are ignored.
            SelectedItemGrid[0].PropertyChanged += new PropertyChangedEventHandler((_, e) =>
            {
                if (e.PropertyName != nameof(ItemCellControl.Item))
                {
                    return;
                }

                var cell = SelectedItemGrid[0];

                if (cell.Item == null)
                {
                    ClearSelection();
                    return;
                }

                // Placeholder text stays until a reply to the summary request fills these boxes.
                LastSoldBox.Text = scene.Envir.Language[LanguageKey.Calculating];
                BuyOrderCountBox.Text = scene.Envir.Language[LanguageKey.Calculating];
                BuyBestPriceBox.Text = scene.Envir.Language[LanguageKey.Calculating];
                CheapestListingBox.Text = scene.Envir.Language[LanguageKey.Calculating];

                Scene.Envir.Enqueue(new MarketSellOrderSummary { Item = cell.Item });
            });

            // Totals follow both inputs, so either box changing recomputes tax and net.
            SellAmountBox.PropertyChanged += new PropertyChangedEventHandler((_, e) =>
            {
                if (e.PropertyName == nameof(SellAmountBox.Value))
                {
                    UpdateTotals();
                }
            });

            SellPriceBox.PropertyChanged += new PropertyChangedEventHandler((_, e) =>
            {
                // nameof on either box gives "Value", so this matches the price box's own value
                // changes.
                if (e.PropertyName == nameof(SellAmountBox.Value))
                {
                    UpdateTotals();
                }
            });

            RegisterButton.MouseClick += (a, b) =>
            {
                var selected = SelectedItemGrid[0].Item;

                if (selected == null)
                {
                    return;
                }

                // Inventory is searched first. The storage grid is checked only when no inventory
                // item has the same Id.
                var item =
                    Scene.InventoryWindow.Grid.Items.FirstOrDefault(x => x.Id == selected.Id) ??
                    Scene.StorageWindow.Grid.Items.FirstOrDefault(x => x.Id == selected.Id);

                // If the item is in neither grid, nothing is sent and the selection stays.
                if (item == null)
                {
                    return;
                }

                // The found item's Grid tells the request which container the item comes from.
                Scene.Envir.Enqueue(new MarketPlaceSellOrder
                {
                    ItemId = item.Id,
                    Grid = item.Grid,
                    Amount = SellAmountBox.Value,
                    PriceEach = (int)SellPriceBox.Value
                });

                // The cell is emptied straight after sending, which fires the Item handler and
                // resets the figures to "-".
                SelectedItemGrid.Items.Clear();
                SelectedItemGrid.UpdateDisplay();

                scene.UpdateDisplays();
            };

            // Window size follows both columns, so it is set after they have their heights.
            AutoSetClientWidth();
            AutoSetClientHeight();

            // With the cell still empty, UpdateDisplay returns at once. UpdateTotals fills the tax
            // and total boxes from the boxes' starting values.
            UpdateDisplay();
            UpdateTotals();
        }

        /// <summary>
        /// Puts the panel into its no-item state. Limiting the amount to 1 keeps the box inside the
        /// range it will have once an item is chosen.
        /// </summary>
        private void ClearSelection()
        {
            var displayText = "-";
            SellAmountBox.MaxValue = 1;

            LastSoldBox.Text = displayText;
            BuyOrderCountBox.Text = displayText;
            BuyBestPriceBox.Text = displayText;
            CheapestListingBox.Text = displayText;
        }

        /// <summary>
        /// Gross is amount times unit price, and tax is gross times the environment's market tax
        /// rate. For example, 5 at 100 each gives gross 500; a rate of 0.1 would give tax 50 and
        /// total 450. The n0 format shows both without decimals.
        /// </summary>
        private void UpdateTotals()
        {
            var gross = SellAmountBox.Value * SellPriceBox.Value;
            var tax = gross * Scene.Envir.MarketTax;

            TaxBox.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {tax:n0}";
            SellTotalBox.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {gross - tax:n0}";
        }

        /// <summary>
        /// Re-checks the selected item against inventory and storage. If it is found, the amount
        /// limit matches its stack size; if it is gone, the panel clears.
        /// </summary>
        public void UpdateDisplay()
        {
            var selected = SelectedItemGrid[0].Item;

            if (selected == null)
            {
                return;
            }

            var item =
                Scene.InventoryWindow.Grid.Items.FirstOrDefault(x => x.Id == selected.Id) ??
                Scene.StorageWindow.Grid.Items.FirstOrDefault(x => x.Id == selected.Id);

            if (item == null)
            {
                ClearSelection();
                return;
            }

            SellAmountBox.MaxValue = item.Amount;
        }

        /// <summary>
        /// Centres the inventory horizontally at the top of the scene. This window is placed at the
        /// left edge, directly under it.
        /// </summary>
        public override void Show()
        {
            base.Show();

            Scene.InventoryWindow.Show();

            Scene.InventoryWindow.X = (Scene.Width - Scene.InventoryWindow.Width) / 2;
            Scene.InventoryWindow.Y = 0;

            Y = Scene.InventoryWindow.Area.Bottom;
            X = 0;

            Scene.WindowOpened(WindowType.MarketSellOrderWindow);
        }

        /// <summary>
        /// Closing also hides the inventory and returns it to the scene's top-left corner.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            Scene.InventoryWindow.Hide();
            Scene.InventoryWindow.X = 0;
            Scene.InventoryWindow.Y = 0;
        }
    }
}
