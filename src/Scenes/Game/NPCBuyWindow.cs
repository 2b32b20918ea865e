/*
 * NPC dialogue and shop interface. NPCMainWindow.Response takes a server NPCResponse and shows its
 * text, with clickable buttons that send NPCButton packets. It also fills NPCBuyWindow's goods
 * list and opens the sell and repair windows as the response allows. Clicking a good opens a
 * BuyItemAmountWindow, which either buys the item (NPCBuyItem) or, in settings mode, stores a
 * target auto-buy amount (NPCAutoBuySetAmount). The auto-buy button copies each auto-buyable good
 * into NPCAutoBuyWindow with the shortfall against the inventory, and that window sends the batch
 * as NPCAutoBuyItems. Both shop windows share one amount prompt, NPCBuyWindow.AmountBox, and
 * dispose the old one before storing a new one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;

using DXLibrary.Envir;
using Game.Enums;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Review window for an auto-buy batch. Each row is a copy of a sale made by NPCBuyWindow's
    /// auto-buy button, with the quantity to buy held in AutoBuyAmount; one button sends the whole
    /// batch.
    /// </summary>
    public class NPCAutoBuyWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        #endregion

        /// <summary>
        /// Rows are drawn by NPCAutoBuyListItem. The list is cleared and refilled each time
        /// NPCBuyWindow's auto-buy button is pressed.
        /// </summary>
        public DXListBoxControl<ClientSale> BuyList;
        public DXLabelControl TotalCostLabel;
        public DXButtonControl BuyButton;

        #region Constructor

        public NPCAutoBuyWindow(GameScene scene) : base(scene)
        {
            Title.TranslationKey = LanguageKey.ToBuy;
            Footer.IsVisible = false;
            IsVisible = false;

            Scene = scene;

            BuyList = new DXListBoxControl<ClientSale>(ClientArea, item => new NPCAutoBuyListItem(item, Scene))
            {
                X = 15,
                Y = 15,
                Width = 300,
                Height = 300,
                FullItemWidth = true
            };

            DXLabelControl label = new DXLabelControl(ClientArea)
            {
                X = 15,
                Width = 75,
                Y = BuyList.Y + BuyList.Height + 10,
                BorderColour = Color.Gray,
                Height = 25,

                TextXPercent = 0.95F,
                TextXPivot = 1,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                TranslationKey = LanguageKey.TotalCost,
            };

            // Sits just right of the caption label, starting one pixel inside it so the two gray
            // borders overlap. It fills the rest of the list's width and starts out showing a gold
            // cost of 0.
            TotalCostLabel = new DXLabelControl(ClientArea)
            {
                X = label.Width + label.X- 1,
                Width = BuyList.Area.Width - label.Width,
                Y = label.Y,
                BorderColour = Color.Gray,
                Height = 25,

                TextXPivot = 0.5F,
                TextXPercent = 0.5F,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {0}",
                BackColour = Color.Black
            };

            // Right-aligned 15 px in from the client edge, with the same width as the total-cost
            // label above it.
            BuyButton = new DXButtonControl(ClientArea)
            {
                Y = TotalCostLabel.Y + TotalCostLabel.Height + 10,
                X = -15,
                XPivot = 1,
                XPercent = 1F,
                Width = TotalCostLabel.Width,
                Height = 25,

                LabelTranslationKey = LanguageKey.BuyAll
            };
            BuyButton.MouseClick += BuyButtonOnMouseClick;

            BuyList.PropertyChanged += BuyListOnPropertyChanged;

            AutoSetClientWidth(15, 0);
            AutoSetClientHeight(15, 0);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Sends one NPCAutoBuyItems packet holding an id/amount pair for each row with a positive
        /// amount. It then disables the button, empties the list and hides the window.
        /// </summary>
        private void BuyButtonOnMouseClick(object sender, MouseEventArgs e)
        {
            if (BuyList.Count == 0) return;

            NPCAutoBuyItems p = new NPCAutoBuyItems();

            foreach (ClientSale item in BuyList.Items)
            {
                // A zero amount arises, for example, when the inventory already holds the target
                // amount; such rows stay visible but are not sent.
                if (item.AutoBuyAmount <= 0) continue;

                p.BuyList.Add(new ItemAmount { Id = item.Info.Id, Amount = item.AutoBuyAmount });
            }

            // If every row is zero, nothing is sent and the window stays open.
            if (p.BuyList.Count == 0) return;

            Scene.Envir.Enqueue(p);
            BuyButton.IsEnabled = false;

            BuyList.ClearItems();

            Hide();
        }

        /// <summary>
        /// Picking a row opens an amount prompt that changes only that row's local AutoBuyAmount.
        /// Nothing is sent to the server until the buy button is pressed.
        /// </summary>
        private void BuyListOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(BuyList.SelectedItem) || BuyList.SelectedItem == null) return;

            ClientSale selected = BuyList.SelectedItem;
            // The cap is ten stacks. For restocking goods it is lowered further to the stock left:
            // for example, stock 20 with 5 already bought caps it at 15.
            int maxAmount = Math.Min(selected.Info.Item.StackSize * 10, int.MaxValue);
            
            if (selected.Info.Restock != RestockType.None)
                maxAmount = Math.Min(maxAmount, selected.Info.Stock - selected.PurchaseCount);

            // The lower bound is 0 whenever the cap is not negative, so a row can be set to buy
            // nothing.
            BuyItemAmountWindow amountBox = new BuyItemAmountWindow(Scene,
                                                                 new UserItem(selected.Info),
                                                                 selected.Info.Currency,
                                                                 selected.Info.Price,
                                                                 Math.Min(0, maxAmount),
                                                                 maxAmount);

            // On confirm, the row stores the new amount, the list redraws, and the total cost is
            // recalculated.
            amountBox.ConfirmButton.MouseClick += (o, a) =>
            {
                selected.AutoBuyAmount = amountBox.Amount;
                BuyList.UpdateDisplay();
                UpdateDisplay();
            };

            // Clearing the selection lets the same row be picked again; the handler returns early
            // on the resulting null selection.
            BuyList.SelectedItem = null;

            // Uses NPCBuyWindow's AmountBox slot, so at most one amount prompt is tracked across
            // both shop windows.
            Scene.NPCBuyWindow.AmountBox?.Dispose();

            Scene.NPCBuyWindow.AmountBox = amountBox;
        }

        /// <summary>
        /// Totals price × AutoBuyAmount over all rows. For example, 100 × 3 plus 50 × 4 in gold
        /// shows 500. With an empty list it falls back to a gold cost of 0.
        /// </summary>
        public void UpdateDisplay()
        {
            if (BuyList.Count == 0)
            {
                TotalCostLabel.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {0}";
                return;
            }

            long totalCost = 0;
            // The first row's currency is the reference; any row with a different currency sets it
            // to null.
            ItemInfo currency = BuyList[0].Info.Currency;

            foreach (ClientSale item in BuyList.Items)
            {
                totalCost += item.Info.Price * item.AutoBuyAmount;

                if (item.Info.Currency != currency)
                    currency = null;
            }

            // When currencies are mixed, no single sum can be shown, so the label switches to a
            // translated combination-cost text and the colour is left unchanged.
            if (currency == null)
            {
                TotalCostLabel.TranslationKey = LanguageKey.CombinationCost;
                return;
            }

            // Clears the key set by the mixed-currency branch before writing the numeric text.
            TotalCostLabel.TranslationKey = LanguageKey.None;
            TotalCostLabel.Text = $"<ITEM={currency.Id}> {totalCost:n0}";
            // Red when the inventory holds less than the total in that currency.
            TotalCostLabel.FontColour = Scene.InventoryWindow.HasItem(currency, totalCost) ? Color.White : Color.Red;
        }
        #endregion
    }

    /// <summary>
    /// Goods list for the current NPC. A click on a row either buys the item or sets its auto-buy
    /// target, depending on ShowBuySettings. It also owns the auto-buy review window and the shared
    /// amount prompt.
    /// </summary>
    public class NPCBuyWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }
        public NPCAutoBuyWindow AutoBuyWindow { get; set; }

        #endregion

        #region Public Variables

        public DXListBoxControl<ClientSale> GoodsList;
        public DXButtonControl BuyAllButton, BuySettingsButton;

        /// <summary>
        /// The one open amount prompt. Each new prompt, from this window or from NPCAutoBuyWindow,
        /// disposes the previous one first.
        /// </summary>
        public BuyItemAmountWindow AmountBox;

        /// <summary>
        /// Selects settings mode. It is read by GoodsListOnPropertyChanged and by every
        /// NPCGoodsListItem, and reset to false by NPCMainWindow.Response.
        /// </summary>
        public bool ShowBuySettings { get; set; }

        #endregion

        #region Constructor

        public NPCBuyWindow(GameScene scene) : base(scene)
        {
            Title.TranslationKey = LanguageKey.ForSale;
            // Anchored to the top-left corner and fixed in place; NPCMainWindow.Response sets its
            // Y to sit below the dialogue window.
            XPivot = 0;
            YPivot = 0;
            XPercent = 0;
            YPercent = 0;
            CanMove = false;

            CloseButton.IsVisible = false;
            Footer.IsVisible = false;
            IsVisible = false;

            Scene = scene;

            AutoBuyWindow = new NPCAutoBuyWindow(scene);


            GoodsList = new DXListBoxControl<ClientSale>(ClientArea, item => new NPCGoodsListItem(item, Scene))
            {
                X = 15,
                Y = 15,
                Width = 300,
                Height = 300,
                FullItemWidth = true
            };

            BuyAllButton = new DXButtonControl(ClientArea)
            {
                X = 10,
                Y = GoodsList.Area.Bottom + 10,
                Width = 130,
                Height = 25,
                LabelTranslationKey = LanguageKey.AutoBuyList,

                Index = 13,
                Slice = new DXSlice(10),
            };
            BuyAllButton.MouseClick += BuyAllButtonOnMouseClick;

            BuySettingsButton = new DXButtonControl(ClientArea)
            {
                X = GoodsList.Area.Right,
                Y = BuyAllButton.Area.Top,
                XPivot = 1,
                Width = 130,
                Height = 25,
                LabelTranslationKey = LanguageKey.Settings,

                Index = 13,
                Slice = new DXSlice(10),
            };

            // Toggles settings mode and redraws the list, so rows switch between showing stock and
            // showing auto-buy amounts and costs.
            BuySettingsButton.MouseClick += (o, e) =>
            {
                ShowBuySettings = !ShowBuySettings;

                GoodsList.UpdateDisplay();
            };

            GoodsList.PropertyChanged += GoodsListOnPropertyChanged;

            AutoSetClientWidth(15, 0);
            AutoSetClientHeight(15, 0);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds NPCAutoBuyWindow's list from the auto-buyable goods, then refreshes its total
        /// and shows it.
        /// </summary>
        private void BuyAllButtonOnMouseClick(object sender, MouseEventArgs e)
        {

            AutoBuyWindow.BuyList.ClearItems();

            foreach (ClientSale item in GoodsList.Items)
            {
                if (!item.Info.CanAutoBuy) continue;

                // The target minus what the inventory already holds, floored at 0. For example, a
                // target of 50 with 30 held gives 20, and 60 held gives 0.
                long amount = Math.Max(0, item.AutoBuyAmount - Scene.InventoryWindow.GetAmount(item.Info.Item));

                // Goods that restock are further limited to the stock left, e.g. 20 − 15 bought =
                // 5.
                if (item.Info.Restock != RestockType.None)                
                    amount = Math.Min(amount, item.Info.Stock - item.PurchaseCount);

                // The copy's AutoBuyAmount is overwritten with the shortfall, so the source row
                // keeps its target.
                AutoBuyWindow.BuyList.AddItem(new ClientSale(item, item.AutoBuyAmount) { AutoBuyAmount = (int)amount });
            }
           
            AutoBuyWindow.UpdateDisplay();

            AutoBuyWindow.Show();
        }

        /// <summary>
        /// Only a non-null selection acts. The null written back by BuyItem or AutoBuyItem falls
        /// through here.
        /// </summary>
        private void GoodsListOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(GoodsList.SelectedItem) || GoodsList.SelectedItem == null) return;

            if (ShowBuySettings)
            {
                AutoBuyItem();
                return;
            }

            BuyItem();
        }

        /// <summary>
        /// The cap starts at ten stacks, rises fivefold for consumables, and is then limited to
        /// remaining stock and to what the player can afford. For example, stack 100 consumable
        /// gives 5000; stock 15 left gives 15; 1000 gold at price 100 gives 10.
        /// </summary>
        private void BuyItem()
        {
            if (GoodsList.SelectedItem == null) return;
            ClientSale selected = GoodsList.SelectedItem;

            int maxAmount = Math.Min(selected.Info.Item.StackSize * 10, int.MaxValue);

            if (selected.Info.Item.Type == ItemType.Consumable)
                maxAmount *= 5;

            if (selected.Info.Restock != RestockType.None)
                maxAmount = Math.Min(maxAmount, selected.Info.Stock - selected.PurchaseCount);

            // Affordability is the held currency divided by the price, using integer division.
            maxAmount = (int)Math.Min(maxAmount, Scene.InventoryWindow.GetAmount(selected.Info.Currency) / selected.Info.Price);

            BuyItemAmountWindow amountBox = new BuyItemAmountWindow(Scene,
                                                                 new UserItem(selected.Info),
                                                                 selected.Info.Currency,
                                                                 selected.Info.Price,
                                                                 Math.Min(1, maxAmount),
                                                                 maxAmount);

            amountBox.ConfirmButton.MouseClick += (o, a) =>
            {
                // A confirmed amount of 0 sends nothing.
                if (amountBox.Amount > 0)
                    Scene.Envir.Enqueue(new NPCBuyItem { Id = selected.Info.Id, Amount = amountBox.Amount });
            };

            GoodsList.SelectedItem = null; //Reset Item

            AmountBox?.Dispose();
            AmountBox = amountBox;
        }

        /// <summary>
        /// Settings-mode counterpart of BuyItem. The prompt is relabelled, the cap is fifty stacks
        /// limited only by remaining stock, and affordability is not checked.
        /// </summary>
        private void AutoBuyItem()
        {
            if (GoodsList.SelectedItem == null) return;

            ClientSale selected = GoodsList.SelectedItem;

            int maxAmount = Math.Min(selected.Info.Item.StackSize * 50, int.MaxValue);

            if (selected.Info.Restock != RestockType.None)
                maxAmount = Math.Min(maxAmount, selected.Info.Stock - selected.PurchaseCount);

            BuyItemAmountWindow amountBox = new BuyItemAmountWindow(Scene, new UserItem(selected.Info),
                                                                selected.Info.Currency,
                                                                selected.Info.Price,
                                                                Math.Min(0, maxAmount),
                                                                maxAmount)
                                                                {
                                                                    Title = { TranslationKey = LanguageKey.NPCAutoBuySetAmount },
                                                                    ConfirmButton =
                                                                    {
                                                                        LabelTranslationKey = LanguageKey.Set
                                                                    }
                                                                };

            amountBox.ConfirmButton.MouseClick += (o, a) =>
            {
                // Sends the target even when it is 0, which lets the target be cleared.
                Scene.Envir.Enqueue(new NPCAutoBuySetAmount { Id = selected.Info.Id, Amount = amountBox.Amount });
            };

            GoodsList.SelectedItem = null; //Reset Item

            AmountBox?.Dispose();
            AmountBox = amountBox;
        }

        /// <summary>
        /// Closing the shop also drops any open amount prompt, then hides the inventory and resets
        /// it to the top-left corner.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            AmountBox?.Dispose();

            Scene.InventoryWindow.Hide();
            Scene.InventoryWindow.X = 0;
            Scene.InventoryWindow.Y = 0;

        }

        /// <summary>
        /// Opens the inventory docked to the top-right corner of the scene, beside the shop.
        /// </summary>
        public override void Show()
        {
            base.Show();

            Scene.InventoryWindow.Show();
            Scene.InventoryWindow.X = Scene.Width - Scene.InventoryWindow.Width;
            Scene.InventoryWindow.Y = 0;

        }

        /// <summary>
        /// Both buttons appear only if at least one good can be auto-bought. The height is then
        /// recalculated for the current content.
        /// </summary>
        public void UpdateDisplay()
        {
            BuyAllButton.IsVisible = GoodsList.Items.Any(x => x.Info.CanAutoBuy);
            BuySettingsButton.IsVisible = GoodsList.Items.Any(x => x.Info.CanAutoBuy);

            AutoSetClientHeight(15, 0);
        }
        #endregion
    }

    /// <summary>
    /// One row of the goods list: item icon, name, price, and either stock information or auto-buy
    /// details, highlighted by selection, focus or hover.
    /// </summary>
    public class NPCGoodsListItem : DXControl, IDXListBoxItem<ClientSale>
    {
        #region Properties

        public GameScene Scene { get; }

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

        public bool CanUpdateColour { get; set; } = true;

        #endregion

        #region Public Variables

        public ItemGridControl ItemGrid;
        public DXLabelControl NameLabel, PriceLabel, StockLabel, AutoBuyLabel;
        #endregion

        #region Constructor
        public NPCGoodsListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 50;

            ItemGrid = new ItemGridControl(this, scene)
            {
                X = 10,
                YPivot = 0.5F,
                YPercent = 0.5F,

                GridType = GridType.Shop,

                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1,
                ReadOnly = true
            };

            ItemGrid.ScrollBar.IsVisible = false;

            // Forwards the icon cell's click to the row, so clicking the icon acts like clicking
            // the row itself.
            ItemGrid.Cells[0].MouseClick += (o, e) => InvokeMouseClick();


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

            PriceLabel = new DXLabelControl(this)
            {
                X = ItemGrid.Area.Right + 10,
                Y = ItemGrid.Area.Bottom,
                YPivot = 1F,
                Text = "-",
                FontColour = Color.White,

                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                PassThrough = true,
            };

            StockLabel = new DXLabelControl(this)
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
        #endregion

        #region Methods
        /// <summary>
        /// Redraws the row from Item. The price turns red when the player cannot afford one unit.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Item == null) return;

            ItemGrid.Items.Clear();
            ItemGrid.Items.Add(new UserItem(Item.Info));
            ItemGrid.UpdateDisplay();

            NameLabel.Text = Scene.Envir.Language.GetName(Item.Info.Item);

            PriceLabel.Text = $"<ITEM={Item.Info.Currency.Id}> {Item.Info.Price:n0}";
            PriceLabel.FontColour = Scene.InventoryWindow.HasItem(Item.Info.Currency, Item.Info.Price) ? Color.White : Color.Red;
            
            // In settings mode, auto-buyable rows show their target amount, and the stock label is
            // reused for the target's total cost (price × target).
            if (Scene.NPCBuyWindow.ShowBuySettings && Item.Info.CanAutoBuy)
            {
                AutoBuyLabel.IsVisible = true;
                AutoBuyLabel.TranslationKey = LanguageKey.AmountVariable;
                AutoBuyLabel.TranslationParameters = new object[] { Item.AutoBuyAmount };

                long amount = Item.Info.Price * Item.AutoBuyAmount;

                StockLabel.Text = $"<ITEM={Item.Info.Currency.Id}> <C=Orange>{amount:n0}";
                StockLabel.FontColour = Scene.InventoryWindow.HasItem(Item.Info.Currency, amount) ? Color.White : Color.Red;
            }
            else
            {
                AutoBuyLabel.IsVisible = false;

                // Red when nothing is left (purchases ≥ stock), otherwise lime. For example, stock
                // 20 with 5 bought shows the restock description and 15/20.
                StockLabel.FontColour = Item.PurchaseCount >= Item.Info.Stock ? Color.Red : Color.Lime;

                // Goods that never restock show no stock text.
                StockLabel.Text = Item.Info.Restock != RestockType.None
                ? $"{Scene.Envir.Language.GetEnumDescription(Item.Info.Restock)} {Item.Info.Stock - Item.PurchaseCount}/{Item.Info.Stock}"
                : string.Empty;
            }
        }

        /// <summary>
        /// Highlight precedence: no item or colouring disabled gives no colour; otherwise selected
        /// beats focused, which beats hovered.
        /// </summary>
        private void UpdateColour()
        {
            if (Item == null || !CanUpdateColour)
            {
                BackColour = Color.Empty;
                return;
            }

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

        /// <summary>
        /// A new Item needs both a redraw and a recolour; a selection change needs only the
        /// recolour.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Item):
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case nameof(Selected):
                    UpdateColour();
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// NPC dialogue window. It shows the NPC's text with reply buttons and opens or closes the buy,
    /// sell and repair windows around each response.
    /// </summary>
    public class NPCMainWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        /// <summary>
        /// Raw response text with placeholders still in it, kept so RefreshText can rebuild the
        /// label.
        /// </summary>
        public string OriginalText = string.Empty;

        #endregion

        #region Public Variables

        public DXLabelControl ResponseLabel;

        /// <summary>
        /// The NPC being talked to. Hide sends NPCClose only while this is set.
        /// </summary>
        public NPCRespawnInfo Info;

        public DateTime NextButtonTime;
        #endregion


        #region Constructor
        public NPCMainWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            CanMove = false;

            IsVisible = false;

            XPercent = 0;
            YPercent = 0;
            XPivot = 0;
            YPivot = 0;

            Footer.IsVisible = false;

            AutoSetClientWidth(10, 450);
            AutoSetClientHeight(10, 150);


            ResponseLabel = new DXLabelControl(ClientArea)
            {
                X = 10,
                Y = 10
            };
        }
        #endregion

        #region Methods
        /// <summary>
        /// Applies a server response. Any previous shop state is closed first. An empty Say hides
        /// the window; otherwise the text is shown and the shop windows are rebuilt below it.
        /// </summary>
        public void Response(NPCResponse p)
        {
            // Close nulls Info, so the Hide call just below does not send NPCClose for an empty
            // response.
            Close();

            if (string.IsNullOrEmpty(p.Say))
            {
                Hide();
                return;
            }

            Show();

            Info = p.Info;
            string title = Info != null ? Scene.Envir.Language.GetName(Info) : string.Empty;
            Title.Text = string.IsNullOrWhiteSpace(title) ? "NPC" : title;

            NextButtonTime = Manager.GameTime.AddMilliseconds(300);

            // The text is set first; button sounds and click handlers are then attached to the
            // label's Buttons.
            OriginalText = p.Say;
            RefreshText();

            BringToFront();

            // Runs the same sizing as the constructor again so the window fits the new text.
            AutoSetClientWidth(10, 450);
            AutoSetClientHeight(10, 150);

            foreach (DXTextControl button in ResponseLabel.Buttons)
            {
                button.Sound = Scene.Envir.GetSound(SoundFile.UI_Beep3, SoundType.System);
                button.MouseClick += (o, e) =>
                {
                    // Each reply button sends its own Button value back to the server.
                    Scene.Envir.Enqueue(new NPCButton { Button = button.Button });
                };
            }

            // Each new dialogue starts the shop in buy mode.
            Scene.NPCBuyWindow.ShowBuySettings = false;

            Scene.NPCBuyWindow.GoodsList.ClearItems();
            // Goods are shown in Info.Order order and scrolled back to the top.
            Scene.NPCBuyWindow.GoodsList.AddItems(p.Sales.OrderBy(x => x.Info.Order));
            Scene.NPCBuyWindow.GoodsList.ScrollBar.Value = 0;

            // The shop windows are placed directly under the dialogue window; the buy window opens
            // only when there are goods.
            Scene.NPCBuyWindow.Y = Area.Height;
            if (Scene.NPCBuyWindow.GoodsList.Count > 0)
            {
                Scene.NPCBuyWindow.Show();
                Scene.NPCBuyWindow.UpdateDisplay();
            }

            Scene.NPCBuyWindow.BringToFront();
            Scene.NPCBuyWindow.AmountBox?.Dispose();

            // The sell and repair windows open only when the response allows them.
            if (p.CanSellItems) Scene.NPCSellWindow.Show();
            if (p.CanRepairItems) Scene.NPCRepairWindow.Show();

            Scene.NPCSellWindow.Y = Area.Height;
            Scene.NPCSellWindow.BringToFront();

            Scene.NPCRepairWindow.Y = Area.Height;
            Scene.NPCRepairWindow.BringToFront();
        }

        /// <summary>
        /// Substitutes $NPCNAME, which falls back to "NPC" when there is no name, $USERNAME and
        /// $TIME into the stored text. The time is formatted in the invariant culture.
        /// </summary>
        public void RefreshText()
        {
            string title = Info != null ? Scene.Envir.Language.GetName(Info) : string.Empty;

            if (string.IsNullOrWhiteSpace(title))
                title = "NPC";

            ResponseLabel.Text = OriginalText
                .Replace("$NPCNAME", title)
                .Replace("$USERNAME", Scene.User?.Name ?? string.Empty)
                .Replace("$TIME", Scene.Envir.ServerTime.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Resets dialogue state and hides all three shop windows along with any amount prompt. It
        /// does not hide this window or notify the server.
        /// </summary>
        public void Close()
        {
            Info = null;

            Scene.NPCBuyWindow.Hide();
            Scene.NPCSellWindow.Hide();
            Scene.NPCRepairWindow.Hide();
            if (Scene.NPCBuyWindow.AmountBox != null)
                Scene.NPCBuyWindow.AmountBox.Dispose();
        }

        /// <summary>
        /// Tells the server the dialogue closed, but only if an NPC was open, then clears the shop
        /// windows before hiding.
        /// </summary>
        public override void Hide()
        {
            if (Info != null)
                Scene.Envir.Enqueue(new NPCClose());

            Close();

            base.Hide();
        }

        #endregion
    }

}
