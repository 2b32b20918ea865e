/*
 * Lets the player pick a marketable item, optionally edit a copy of it, see a market summary for
 * it and place a pre-order (a buy request) with an amount and a price for each unit. The left
 * panel is a filtered list of item definitions. Selecting one puts a single UserItem into the
 * one-cell grid on the right. When that cell's item changes, the summary boxes either reset or
 * show loading text while a MarketPreOrderSummary request is queued. The summary boxes are public
 * so their text can be set from outside this class. Amount and price edits recompute the total,
 * and Register queues a MarketPlacePreOrder and empties the grid.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class MarketPreOrderWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        #region Item List

        public DXTextBoxControl ItemNameFilterEdit { get; set; }
        public DXListBoxControl<ItemInfo> ItemList { get; set; }

        #endregion

        public ItemGridControl SelectedItemGrid { get; set; }
        public DXButtonControl EditButton { get; set; }

        public DXLabelControl LastSoldBox { get; set; }
        public DXLabelControl SellOrderCountBox { get; set; }
        public DXLabelControl SellBestPriceBox { get; set; }
        public DXLabelControl HighestListingBox { get; set; }

        public DXNumberBox<int> BuyAmountBox { get; set; }
        public DXNumberBox<long> BuyPriceBox { get; set; }
        public DXLabelControl BuyTotalBox { get; set; }
        public DXButtonControl RegisterButton { get; set; }

        public DXControl Left { get; set; }
        public DXControl Right { get; set; }

        public MarketPreOrderWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.MarketPreOrderTitle;
            Footer.IsVisible = false;

            IsVisible = false;

            #region Left Side

            Left = new DXControl(ClientArea);

            // Closing disposes the window and sets the scene's reference to null, rather than just
            // hiding it.
            CloseButton.MouseClick += (o, e) =>
            {
                scene.MarketPreOrderWindow.Dispose();
                scene.MarketPreOrderWindow = null;
            };

            var itemNameLabel = new DXLabelControl(Left)
            {
                X = 15F,
                Y = 15F,
                Height = 25F,
                TranslationKey = LanguageKey.Filter,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F
            };

            ItemNameFilterEdit = new DXTextBoxControl(Left)
            {
                X = itemNameLabel.Area.Right + 5F,
                Y = itemNameLabel.Y,
                Width = 165F,
            };
            // Every change to the filter text rebuilds the whole item list through UpdateDisplay.
            ItemNameFilterEdit.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(ItemNameFilterEdit.Text)) return;
                UpdateDisplay();
            };

            ItemList = new DXListBoxControl<ItemInfo>(Left, p => new ItemInfoListItem(p, Scene))
            {
                X = 15F,
                Y = itemNameLabel.Area.Bottom + 10F,
                Width = itemNameLabel.Area.Width + ItemNameFilterEdit.Width + 5F,
                Height = 340F,
                FullItemWidth = true
            };
            // A new selection replaces the grid's contents with a fresh UserItem of amount 1 built
            // from the chosen definition. Deselecting leaves the grid empty. The summary request
            // is sent by the cell-level Item handler in the Events region, not here.
            ItemList.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(ItemList.SelectedItem)) return;

                SelectedItemGrid.Items.Clear();

                if (ItemList.SelectedItem != null)
                    SelectedItemGrid.Items.Add(new UserItem(ItemList.SelectedItem) {Amount = 1});

                SelectedItemGrid.UpdateDisplay();
            };

            // Left must be sized to its children before Right is placed, because Right's X is read
            // from Left.Area.Right.
            Left.AutoSetSize();

            #endregion

            #region Right Side

            // The height is the filter row plus the list plus the 10 px gap between them, so both
            // columns end at the same height.
            Right = new DXControl(ClientArea)
            {
                X = Left.Area.Right + 10F,
                Y = itemNameLabel.Y,
                Width = 350F,
                Height = itemNameLabel.Height + ItemList.Height + 10F
            };

            var itemNameDisplay = new DXLabelControl(Right)
            {
                XPercent = 0.5F,
                XPivot = 0.5F, 
                FontSize = 20F, 
                FontColour = Color.Cornsilk, 
                FontStyle = FontStyle.Bold, 
                TranslationKey = LanguageKey.CurrentSelectedItem,
            };

            // A 1×1 grid holds at most one item, which is why every later access uses index 0.
            SelectedItemGrid = new ItemGridControl(Right, Scene)
            {
                Y = itemNameDisplay.Area.Bottom + 5F,
                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1,
                ReadOnly = true,
                XPercent = 0.5F,
                XPivot = 0.5F
            };
            // With one cell there is nothing to scroll. The cell's amount label is hidden because
            // the order amount comes from BuyAmountBox.
            SelectedItemGrid.ScrollBar.IsVisible = false;
            SelectedItemGrid[0].AmountLabel.IsVisible = false;

            EditButton = new DXButtonControl(Right)
            {
                X = SelectedItemGrid.Area.Right + 10F,
                Y = SelectedItemGrid.Area.Bottom,
                YPivot = 1F,
                Width = 60F,
                Height = 25F,
                LabelTranslationKey = LanguageKey.Edit,
                Index = 13,
                Slice = new DXSlice(10)
            };
            // The editor works on a copy of the item, so cancelling leaves the grid untouched.
            // Only the Save click swaps the grid's content for the edited window.Item.
            EditButton.MouseClick += (o, e) =>
            {
                var item = SelectedItemGrid[0].Item;

                if (item != null)
                {
                    var window = new EditItemWindow(Scene)
                    {
                        Item = new UserItem(item),
                        Modal = true
                    };
                    window.Show();

                    window.SaveButton.MouseClick += (_, __) =>
                    {
                        SelectedItemGrid.Items.Clear();

                        SelectedItemGrid.Items.Add(window.Item);
                        SelectedItemGrid.UpdateDisplay();
                    };
                }
            };

            // The divider is centred and spans Right's width minus 40 px.
            var line1 = new DXControl(Right)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                WidthPercent = 1F,
                Width = -40,
                Height = 1F,
                Y = SelectedItemGrid.Area.Bottom + 10F,
                BackColour = Color.Gray,
            };

            // XPivot 1 anchors the label's right edge 10 px left of the grid's left edge, with
            // right-aligned text. The value box then starts 10 px right of the label.
            var lastSoldLabel = new DXLabelControl(Right)
            {
                X = SelectedItemGrid.Area.X - 10F,
                XPivot = 1F,
                Y = SelectedItemGrid.Area.Bottom + 20F,
                Height = 25F,
                TextXPercent = 1F,
                TextXPivot = 1F,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                TranslationKey = LanguageKey.LastSold,
                FontColour = Color.Cornsilk
            };

            LastSoldBox = new DXLabelControl(Right)
            {
                X = lastSoldLabel.Area.Right + 10F,
                Y = lastSoldLabel.Area.Y,
                Height = lastSoldLabel.Height,
                Width = 100F,
                BackColour = Color.Black,
                BorderColour = Color.Gray,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F
            };

            // Each later row copies the styling of the row above with CopyFrom, then overrides its
            // text and Y. Each row sits 10 px below the one before.
            var sellOrderCountLabel = new DXLabelControl(Right);
            sellOrderCountLabel.CopyFrom(lastSoldLabel);
            sellOrderCountLabel.Text = "Total Sell Orders";
            sellOrderCountLabel.Y = lastSoldLabel.Area.Bottom + 10F;

            SellOrderCountBox = new DXLabelControl(Right);
            SellOrderCountBox.CopyFrom(LastSoldBox);
            SellOrderCountBox.Y = sellOrderCountLabel.Y;

            var sellBestPriceLabel = new DXLabelControl(Right);
            sellBestPriceLabel.CopyFrom(sellOrderCountLabel);
            sellBestPriceLabel.Text = "Lowest Sell Order Price";
            sellBestPriceLabel.Y = sellOrderCountLabel.Area.Bottom + 10F;

            SellBestPriceBox = new DXLabelControl(Right);
            SellBestPriceBox.CopyFrom(SellOrderCountBox);
            SellBestPriceBox.Y = sellBestPriceLabel.Y;

            var highestListingLabel = new DXLabelControl(Right);
            highestListingLabel.CopyFrom(sellBestPriceLabel);
            highestListingLabel.Text = "Highest Pre Order Price";
            highestListingLabel.Y = sellBestPriceLabel.Area.Bottom + 10F;

            HighestListingBox = new DXLabelControl(Right);
            HighestListingBox.CopyFrom(SellBestPriceBox);
            HighestListingBox.Y = highestListingLabel.Y;

            // Line 2

            var line2 = new DXControl(Right);
            line2.CopyFrom(line1);
            line2.Y = HighestListingBox.Area.Bottom + 10F;

            // This row starts 20 px below the last summary label, which leaves room for the second
            // divider placed 10 px below HighestListingBox.
            var buyAmountLabel = new DXLabelControl(Right);
            buyAmountLabel.CopyFrom(lastSoldLabel);
            buyAmountLabel.Y = highestListingLabel.Area.Bottom + 20F;
            buyAmountLabel.TranslationKey = LanguageKey.MarketPreOrderBuyAmount;

            // The amount is limited to the range 1 to 1,000,000.
            BuyAmountBox = new DXNumberBox<int>(Right, 1, 1_000_000)
            {
                X = buyAmountLabel.Area.Right + 10F,
                Y = buyAmountLabel.Area.Y,
                Height = lastSoldLabel.Height,
                Width = 100F,
            };

            var priceEachLabel = new DXLabelControl(Right);
            priceEachLabel.CopyFrom(buyAmountLabel);
            priceEachLabel.TranslationKey = LanguageKey.MarketPreOrderBuyPriceEach;
            priceEachLabel.Y = buyAmountLabel.Area.Bottom + 10F;

            // The bounds come from the constructor. CopyFrom then copies the amount box's layout,
            // and Y is moved to this row.
            BuyPriceBox = new DXNumberBox<long>(Right, 1, 1_000_000_000);
            BuyPriceBox.CopyFrom(BuyAmountBox);
            BuyPriceBox.Y = priceEachLabel.Y;

            var priceTotalLabel = new DXLabelControl(Right);
            priceTotalLabel.CopyFrom(priceEachLabel);
            priceTotalLabel.TranslationKey = LanguageKey.Total;
            priceTotalLabel.Y = priceEachLabel.Area.Bottom + 10F;

            BuyTotalBox = new DXLabelControl(Right);
            BuyTotalBox.CopyFrom(BuyAmountBox);
            BuyTotalBox.Y = priceTotalLabel.Y;
            BuyTotalBox.TextYPercent = 0.5F;
            BuyTotalBox.TextYPivot = 0.5F;
            // The total starts at 1, the product of both boxes' minimum values, and keeps that
            // value until UpdateTotals first runs.
            BuyTotalBox.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> 1";

            RegisterButton = new DXButtonControl(Right)
            {
                X = BuyTotalBox.Area.X,
                Y = BuyTotalBox.Area.Bottom + 15F,
                Width = 100F,
                Height = 25F,
                Index = 13,
                Slice = new DXSlice(10),
                LabelTranslationKey = LanguageKey.Register
            };

            #endregion

            #region Events
            // A change to either number recomputes the displayed total. Other property changes are
            // ignored.
            BuyAmountBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(BuyAmountBox.Value))
                    UpdateTotals();
            };
            BuyPriceBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(BuyPriceBox.Value))
                    UpdateTotals();
            };

            // This handler drives the summary panel from whatever item the single cell holds,
            // including an edited copy. A null item resets everything through ClearSelection.
            SelectedItemGrid[0].PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(ItemCellControl.Item)) return;

                var cell = SelectedItemGrid[0];

                if (cell.Item == null)
                {
                    ClearSelection();
                    return;
                }

                LastSoldBox.Text = scene.Envir.Language[LanguageKey.Loading];

                SellOrderCountBox.Text = scene.Envir.Language[LanguageKey.Loading];
                SellBestPriceBox.Text = scene.Envir.Language[LanguageKey.Loading];

                // Edit is enabled only for equipment or for items whose Durability is above 0. For
                // example, a non-equipment item with Durability 0 keeps the button disabled.
                EditButton.IsEnabled = cell.Item.Info.IsEquipment || cell.Item.Info.Durability > 0;

                // The request carries the cell's own item, so any edits made in the editor are
                // part of the summary query.
                Scene.Envir.Enqueue(new Shared.Network.Game.MarketPreOrderSummary
                {
                    Item = cell.Item
                });
            };

            // Nothing is sent when the grid is empty. Otherwise a copy of the item is made with
            // Amount taken from BuyAmountBox, so the grid's item keeps its amount of 1.
            RegisterButton.MouseClick += (o, e) =>
            {
                var item = SelectedItemGrid[0].Item;
                if (item != null)
                {
                    item = new UserItem(item) { Amount = BuyAmountBox.Value };
                    // The price box's maximum of 1,000,000,000 is below int's maximum of
                    // 2,147,483,647, so this cast holds any value the box allows.
                    scene.Envir.Enqueue(new Shared.Network.Game.MarketPlacePreOrder { Item = item, PriceEach = (int)BuyPriceBox.Value });

                    SelectedItemGrid.Items.Clear();
                    SelectedItemGrid.UpdateDisplay();
                }
            };
            #endregion

            AutoSetClientWidth();
            AutoSetClientHeight();

            UpdateDisplay();
        }

        /// <summary>
        /// All four summary boxes are reset to "-". Edit is disabled because there is no item left
        /// to edit.
        /// </summary>
        void ClearSelection()
        {
            LastSoldBox.Text = "-";

            SellOrderCountBox.Text = "-";
            SellBestPriceBox.Text = "-";
            HighestListingBox.Text = "-";

            EditButton.IsEnabled = false;
        }

        /// <summary>
        /// The total is shown in gold, prefixed by the gold item's tag.
        /// </summary>
        void UpdateTotals()
        {
            // The int amount is promoted to long before multiplying. The largest product,
            // 1,000,000 × 1,000,000,000 = 10^15, fits in a long. For example, 5 units at 2,500
            // each gives 12,500.
            var price = BuyAmountBox.Value * BuyPriceBox.Value;

            // The n0 format adds group separators and drops decimals, so 12500 is displayed as
            // "12,500".
            BuyTotalBox.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {price:n0}";
        }


        /// <summary>
        /// Rebuilds the list from every ItemInfo in the context. Items are sorted by Type and then
        /// by localized name. Only items with CanMarket set are kept, and only those whose
        /// localized name contains the filter text, ignoring case. An empty filter keeps every
        /// marketable item.
        /// </summary>
        public void UpdateDisplay()
        {
            // The selection is saved before ClearItems so it can be restored after the rebuild.
            var oldItem = ItemList.SelectedItem;

            ItemList.ClearItems();

            var list = Scene.Envir.Context.GetItems<ItemInfo>()
                .OrderBy(x => x.Type)
                .ThenBy(x => Scene.Envir.Language.GetName(x));
            foreach (var info in list)
            {
                if (!info.CanMarket) continue;

                if (!string.IsNullOrEmpty(ItemNameFilterEdit.Text) && !Scene.Envir.Language.GetName(info).Contains(ItemNameFilterEdit.Text, StringComparison.OrdinalIgnoreCase))
                    continue;

                ItemList.ItemsList.Add(info);
            }

            // The scroll bar is updated before the display so it matches the new item count.
            ItemList.UpdateScrollBar();
            ItemList.UpdateDisplay();

            // Restoring uses reference equality. If the filter removed the old item,
            // FirstOrDefault returns null and the selection is cleared.
            if (oldItem != null)
                ItemList.SelectedItem = ItemList.ItemsList.FirstOrDefault(x => x == oldItem);
        }

        /// <summary>
        /// Shows the left panel, moves Right back beside it and widens the client area to fit.
        /// </summary>
        public void Expand()
        {
            Left.IsVisible = true;
            Right.X = Left.Area.Right + 10F;

            AutoSetClientWidth();
        }

        /// <summary>
        /// Hides the left panel and moves Right to the 15 px left margin, then narrows the client
        /// area.
        /// </summary>
        public void Shrink()
        {
            Left.IsVisible = false;
            Right.X = 15F;

            AutoSetClientWidth();
        }

        /// <summary>
        /// Reports the opening to the scene after the base window has been shown.
        /// </summary>
        public override void Show()
        {
            base.Show();
            Scene.WindowOpened(WindowType.MarketPreOrderWindow);
        }
    }
}
