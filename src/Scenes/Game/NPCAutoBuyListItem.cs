/*
 * Shows one row of an NPC auto-buy list: an item icon, name, unit price, the auto-buy count and
 * the total cost for that count. Prices turn red when the inventory cannot cover them in the
 * sale's currency. Setting Item refreshes the display and the highlight, and the mouse and focus
 * overrides re-evaluate the highlight. The background colour depends on selected, focused and
 * hovered state in that order.
 */
using DXLibrary;
using DXLibrary.Controls;
using Game.Models.Automation;
using Shared.DbModels;
using Shared.Models;
using System.Drawing;

namespace Game.Scenes.Game
{
    public class NPCAutoBuyListItem : DXControl, IDXListBoxItem<ClientSale>
    {
        public GameScene Scene { get; }

        /// <summary>
        /// A single read-only slot used only to show the item's icon; its scroll bar is hidden
        /// because it never holds more than one item.
        /// </summary>
        public ItemGridControl ItemGrid;
        public DXLabelControl NameLabel;
        public DXLabelControl PriceLabel;
        public DXLabelControl TotalLabel;
        public DXLabelControl AutoBuyLabel;

        private ClientSale _Item;
        public ClientSale Item
        {
            get => _Item;
            set => SetProperty(ref _Item, value);
        }

        private bool _Selected;
        public bool Selected
        {
            get => _Selected;
            set => SetProperty(ref _Selected, value);
        }

        /// <summary>
        /// When false, UpdateColour always leaves the background empty, whatever the selection,
        /// focus or hover state.
        /// </summary>
        public bool CanUpdateColour { get; set; } = true;

        public NPCAutoBuyListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 50;

            ItemGrid = new ItemGridControl(this, scene)
            {
                X = 10,
                YPivot = 0.5F,
                YPercent = 0.5F,
                GridType = Shared.Enums.GridType.None,
                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1,
                ReadOnly = true,
            };
            ItemGrid.ScrollBar.IsVisible = false;

            // The position is taken from the grid's Area at construction, so the label sits 10 px
            // right of the icon and level with its top.
            NameLabel = new DXLabelControl(this)
            {
                X = ItemGrid.Area.Right + 10,
                Y = ItemGrid.Area.Top,
                IsInteractable = false,
                Text = "-",
                FontColour = Color.Yellow,
                Height = 25,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
            };

            // With YPivot 1, the label's bottom edge sits on the grid's bottom edge, stacking it
            // under the name.
            PriceLabel = new DXLabelControl(this)
            {
                X = NameLabel.X,
                Y = ItemGrid.Area.Bottom,
                YPivot = 1F,
                IsInteractable = false,
                Text = "-",
                FontColour = Color.White,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
            };

            // Anchored to the row's right edge with a 10 px inset and bottom-aligned with the
            // icon; AutoBuyLabel mirrors it at the top.
            TotalLabel = new DXLabelControl(this)
            {
                X = -10,
                Y = ItemGrid.Area.Bottom,
                YPivot = 1F,
                XPercent = 1,
                XPivot = 1,
                IsInteractable = false,
                Text = "-",
                FontColour = Color.White,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
            };

            AutoBuyLabel = new DXLabelControl(this)
            {
                X = -10,
                Y = ItemGrid.Area.Top,
                XPercent = 1,
                XPivot = 1,
                IsInteractable = false,
                Text = "-",
                FontColour = Color.White,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
            };
        }
        /// <summary>
        /// With a null Item nothing is changed, so the labels keep their last text. Otherwise the
        /// grid is refilled with a fresh UserItem built from the sale info, and each label is
        /// rebuilt from it.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Item != null)
            {
                ItemGrid.Items.Clear();
                ItemGrid.Items.Add(new UserItem(Item.Info));
                ItemGrid.UpdateDisplay();


                NameLabel.Text = Scene.Envir.Language.GetName(Item.Info.Item);

                // The currency's Id is embedded as an ITEM tag ahead of the amount, which is
                // formatted with group separators and no decimals.
                PriceLabel.Text = $"<ITEM={Item.Info.Currency.Id}> {Item.Info.Price:n0}";
                // Red when the inventory does not hold the unit price in this currency, white
                // otherwise.
                PriceLabel.FontColour = Scene.InventoryWindow.HasItem(Item.Info.Currency, Item.Info.Price) ? Color.White : Color.Red;

                AutoBuyLabel.IsVisible = true;
                AutoBuyLabel.TranslationKey = Shared.Enums.LanguageKey.AutoBuyCount;
                AutoBuyLabel.TranslationParameters = new object[] { Item.AutoBuyAmount };

                // The total for the whole auto-buy count; for example, a price of 1,500 with an
                // AutoBuyAmount of 4 gives 6,000, which is checked against the inventory the same
                // way as the unit price.
                int total = Item.Info.Price * Item.AutoBuyAmount;

                TotalLabel.Text = $"<ITEM={Item.Info.Currency.Id}> {total:n0}";
                TotalLabel.FontColour = Scene.InventoryWindow.HasItem(Item.Info.Currency, total) ? Color.White : Color.Red;
            }
        }

        /// <summary>
        /// Precedence is selected, then focused, then hovered, each a darker red; a null Item or
        /// CanUpdateColour false falls through to an empty background.
        /// </summary>
        private void UpdateColour()
        {
            if (Item != null && CanUpdateColour)
            {
                if (Selected)
                {
                    BackColour = Color.FromArgb(128, 64, 64);
                    return;
                }

                if (Manager.FocusControl == this)
                {
                    BackColour = Color.FromArgb(96, 48, 48);
                    return;
                }

                if (Manager.MouseControl == this)
                {
                    BackColour = Color.FromArgb(64, 32, 32);
                    return;
                }
            }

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

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Selected):
                    UpdateColour();
                    break;
                // A new item changes both the shown text and whether a highlight applies, so both
                // are refreshed.
                case nameof(Item):
                    UpdateDisplay();
                    UpdateColour();
                    break;
            }
        }
    }
}
