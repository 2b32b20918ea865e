/*
 * Builds the game store window. One part shows store entries in a scrolling two-row grid of
 * GameStoreItemControl panels; the other is a charge page for ordering game gold, with order and
 * payment history lists. UpdateSelection filters the database entries by category and name text,
 * then hands off to UpdateDisplay, which turns the scroll value into a first entry and pixel
 * offset and places each panel. Category, search and scroll changes feed that chain through the
 * property-changed handlers. The outstanding and verifying amounts arrive through UpdateBalance,
 * and its Balance change refreshes the panels, because game-gold-effect items read it. Process
 * re-enables the order button after its cooldown.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using DXLibrary.Enums;
using Game.Enums;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public partial class GameStoreWindow : DXWindowControl
    {
        public GameScene Scene { get; set; }
        public DXCheckControl AccountBuffCheck;
        public DXTabControl TabControl { get; set; }

        public DXTabPageControl StorePage { get; set; }
        public DXListBoxControl<StoreCategory> CategoryBox { get; set; }
        public DXTextBoxControl ItemNameSearchEdit { get; set; }
        public DXLabelControl GameGoldLabel { get; set; }
        public DXControl StoreList { get; set; }
        public DXScrollBarControl StoreListScrollBar { get; set; }
        public List<GameStoreInfo> StoreItems { get; set; } = new List<GameStoreInfo>();
        /// <summary>
        /// The panels are reused while scrolling: UpdateDisplay reassigns their entries instead of
        /// creating new controls.
        /// </summary>
        public List<GameStoreItemControl> ItemPanels = new List<GameStoreItemControl>();

        public DXTabControl ChargeTabControl { get; set; }
        public DXTabPageControl OrderPage { get; set; }
        public DXTabPageControl PaymentTabPage { get; set; }

        public DXTabPageControl ChargePage { get; set; }
        public DXNumberBox<int> ChargeAmountBox { get; set; }
        public DXLabelControl ChargeCostLabel { get; set; }
        public DXButtonControl OrderButton { get; set; }
        public DXLabelControl OutstandingLabel { get; set; }
        public DXListBoxControl<ClientGameGoldOrder> OrderList { get; set; }
        public DXListBoxControl<ClientPaymentHistory> PaymentList { get; set; }
        public DXImageControl ChargeAlert { get; set; }
        public DXImageControl OrderAlert { get; set; }

        public DXTabPageControl HistoryPage { get; set; }

        public decimal Balance
        {
            // Holds the sum of the absolute outstanding and verifying amounts set by
            // UpdateBalance. Any nonzero value disables GameGold-effect panels.
            get => _Balance;
            set => SetProperty(ref _Balance, value, nameof(Balance));
        }
        private decimal _Balance;

        /// <summary>
        /// Server time before which the order button stays disabled after a confirmed charge order.
        /// </summary>
        public DateTime NextOrderTime;
        public GameStoreWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            Footer.IsVisible = false;
            Title.TranslationKey = LanguageKey.GameStore;
            IsVisible = false;

            GameGoldLabel = new DXLabelControl(ClientArea)
            {
                X = -16,
                XPercent = 1,
                XPivot = 1,
                Width = 150,
                Height = 25,
                Y = 10,
                BorderColour = Color.Gray,
                BackColour = Color.Black,
                TextYPivot = .5F,
                TextYPercent = .5F,
                Text = $"<ITEM={scene.Envir.GameGoldItemInfo.Id}> 0"
            };

            // Placed left of the game gold label: the 16 pixel margin, plus the label's 150 width,
            // plus a 15 pixel gap.
            AccountBuffCheck = new DXCheckControl(ClientArea)
            {
                X = -16 - GameGoldLabel.Width - 15,
                Y = 10,
                XPivot = 1,
                XPercent = 1,
                Text = "Account Buffs",
                CanCheck = false
            };
            // CanCheck is false, so a click does not flip the box. It asks for confirmation, and
            // Yes sends the opposite of the AccountBuff value read at the moment of the click.
            AccountBuffCheck.MouseClick += (_, _) =>
            {
                bool enabled = scene.AccountBuff;
                DXMessageBoxControl message = new DXMessageBoxControl(Scene, LanguageKey.GameStore, LanguageKey.AccountBuffToggle, DXMessageButton.Yes | DXMessageButton.Cancel)
                {
                    Message =
                    {
                        TranslationParameters = new object[] { !enabled ? "On" : "Off" }
                    }
                };

                message.YesAction = () => Scene.Envir.Enqueue(new GameStoreAccountBuffs { Enabled = !enabled });
            };

            TabControl = new DXTabControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Width = 820,
                Height = 490,
                PassThrough = true,
                ButtonContainer =
                {
                    PassThrough = true,
                }
            };

            // UpdateSelection dereferences CategoryBox, ItemNameSearchEdit, ItemPanels[0] and
            // StoreListScrollBar, so it has to run after both pages are built.
            CreateStorePage();
            CreateChargePage();
            ChargePage.TabButton.IsVisible = false;

            AutoSetClientWidth();
            AutoSetClientHeight();

            UpdateSelection();
        }
        public override void Process()
        {
            base.Process();

            // Checked only while the button is disabled. It comes back once server time passes
            // NextOrderTime, ten seconds after a confirmed order.
            if (!OrderButton.IsEnabled)
            {
                OrderButton.IsEnabled = Scene.Envir.ServerTime > NextOrderTime;
            }
        }

        private void CreateChargePage()
        {
            ChargePage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.Charge
            };

            DXLabelControl ChargeAmountLabel = new DXLabelControl(ChargePage)
            {
                X = 100,
                Y = 20,
                XPivot = 1,
                Text = $"{Scene.Envir.Language[LanguageKey.GameGold]} <ITEM={Scene.Envir.GameGoldItemInfo.Id}>",
                FontColour = Color.White,
                Height = 25,
                TextYPivot = .5F,
                TextYPercent = .5F,
            };

            // Accepts amounts from 100 to 1,000,000.
            ChargeAmountBox = new DXNumberBox<int>(ChargePage, 100, 1000000)
            {
                X = ChargeAmountLabel.X + 5,
                Y = ChargeAmountLabel.Y,
                Width = 120,
                Height = 25,
            };

            DXLabelControl ChargeCostTextLabel = new DXLabelControl(ChargePage)
            {
                X = 100,
                Y = ChargeAmountBox.Area.Bottom + 10,
                XPivot = 1,
                TranslationKey = LanguageKey.Cost,
                FontColour = Color.White,
                Height = 25,
                TextYPivot = .5F,
                TextYPercent = .5F,
            };

            ChargeCostLabel = new DXLabelControl(ChargePage)
            {
                X = ChargeAmountBox.Area.Left,
                Y = ChargeCostTextLabel.Y,
                Width = 120,
                Height = 25,
                TextYPercent = .5F,
                TextYPivot = .5F,
                BackColour = Color.Black,
                BorderColour = Color.Gray,
                Text = $"£ {ChargeAmountBox.Value * .01M:n2}",
                TextX = 5,
            };

            ChargeAmountBox.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ChargeAmountBox.Value))
                {
                    // The price in pounds is one hundredth of the amount, so 2500 shows £ 25.00.
                    // This keeps the label in step with every value change.
                    ChargeCostLabel.Text = $"£ {ChargeAmountBox.Value * .01M:n2}";
                }
            };

            OrderButton = new DXButtonControl(ChargePage)
            {
                X = 105,
                Y = ChargeCostTextLabel.Area.Bottom + 10,
                Width = 120,
                Height = 25,
                Index = 13,
                Slice = new DXSlice(10),
                LabelTranslationKey = LanguageKey.Buy,
            };
            OrderButton.MouseClick += (_, _) =>
            {
                // Values under the box's 100 minimum do nothing.
                if (ChargeAmountBox.Value >= 100)
                {
                    DXMessageBoxControl message = new DXMessageBoxControl(Scene, LanguageKey.Charge, LanguageKey.ConfirmChargeOrder, DXMessageButton.Yes | DXMessageButton.Cancel)
                    {
                        Message =
                        {
                            TranslationParameters = new object[] { Scene.Envir.GameGoldItemInfo.Id, ChargeAmountBox.Text, ChargeCostLabel.Text }
                        }
                    };

                    message.YesAction = () =>
                    {
                        // Confirming starts a ten-second cooldown, disables the button until
                        // Process re-enables it, sends the order and resets the box to its
                        // minimum.
                        NextOrderTime = Scene.Envir.ServerTime.AddSeconds(10);
                        OrderButton.IsEnabled = false;

                        Scene.Envir.Enqueue(new GameStoreOrder { OrderAmount = ChargeAmountBox.Value });
                        ChargeAmountBox.Value = ChargeAmountBox.MinValue;
                    };
                }
            };



            // The reference line shows the player's name in lime.
            DXLabelControl GameGoldChargeInfoLabel = new DXLabelControl(ChargePage)
            {
                X = -10,
                Y = 10,
                XPivot = 1,
                XPercent = 1,
                Width = 200,
                BackColour = Color.Black,
                BorderColour = Color.Gray,
                Text = $"<C=ORANGE>[UK]</C> Bank Transfer Details\n\nName: Example Trading Ltd\nAccount Number: 00000000\nSort Code: 00-00-00\nReference: <C=LIME>{Scene.User.Name}</C>",
                TextX = 5,
                TextY = 5
            };

            DXLabelControl LowestPriceLabel = new DXLabelControl(ChargePage)
            {
                X = GameGoldChargeInfoLabel.Area.Left + (GameGoldChargeInfoLabel.Width / 2),
                Y = GameGoldChargeInfoLabel.Area.Bottom + 5,
                TranslationKey = LanguageKey.LowestLivePrice,
                XPivot = .5F,
                FontColour = Color.Yellow,
                FontSize = 12F,
                Sound = Scene.Envir.GetSound(SoundFile.ClickB1Click, SoundType.System),
            };

            // Anchored to the page's bottom-right corner. UpdateBalance fills it in.
            OutstandingLabel = new DXLabelControl(ChargePage)
            {
                X = -10,
                Y = -5,
                Width = 160,
                Height = 25,
                BackColour = Color.Black,
                BorderColour = Color.Gray,
                XPercent = 1,
                XPivot = 1,
                YPercent = 1,
                YPivot = 1,
                TextYPivot = .5F,
                TextYPercent = .5F,
                TextX = 5,
            };

            DXLabelControl OutstandingTextLabel = new DXLabelControl(ChargePage)
            {
                X = OutstandingLabel.Area.Left - 5,
                Y = OutstandingLabel.Area.Top,
                TranslationKey = LanguageKey.Outstanding,
                Height = 25,
                XPivot = 1,
                TextYPivot = .5F,
                TextYPercent = .5F,
            };

            // The tab control spans the page width minus 20 and sits 35 pixels above the bottom,
            // leaving room for the warning label under it.
            ChargeTabControl = new DXTabControl(ChargePage)
            {
                Y = -35,
                Height = 288,
                YPercent = 1,
                YPivot = 1,
                Width = -20,
                XPercent = .5F,
                XPivot = .5F,
                WidthPercent = 1,
            };

            OrderPage = new DXTabPageControl(ChargeTabControl)
            {
                ButtonTranslationKey = LanguageKey.Orders
            };

            // Each order row is drawn by a GameGoldOrderListItem, and each payment row below by a
            // PaymentHistoryListItem.
            OrderList = new DXListBoxControl<ClientGameGoldOrder>(OrderPage, (_) => new GameGoldOrderListItem(_, Scene))
            {
                X = 10,
                Y = 10,
                Width = -20,
                Height = -20,
                HeightPercent = 1,
                WidthPercent = 1,
                FullItemWidth = true,
            };

            PaymentTabPage = new DXTabPageControl(ChargeTabControl)
            {
                ButtonTranslationKey = LanguageKey.PaymentHistory
            };

            PaymentList = new DXListBoxControl<ClientPaymentHistory>(PaymentTabPage, (_) => new PaymentHistoryListItem(_, Scene))
            {
                X = 10,
                Y = 10,
                Width = -20,
                Height = -20,
                HeightPercent = 1,
                WidthPercent = 1,
                FullItemWidth = true,
            };

            DXLabelControl WarningLabel = new DXLabelControl(ChargePage)
            {
                X = 10,
                Y = ChargeTabControl.Area.Bottom + 5,
                TranslationKey = LanguageKey.StreamersWarning,
                Height = 25,
                FontSize = 12F,
                FontColour = Color.Red,
            };


            // The alert icons start hidden. OrderAlert copies ChargeAlert's setup onto the orders
            // tab button.
            ChargeAlert = new DXImageControl(ChargePage.TabButton)
            {
                XPercent = 1,
                XPivot = 1,
                Index = 73,
                IsVisible = false,
                IsInteractable = false
            };

            OrderAlert = new DXImageControl(OrderPage.TabButton);
            OrderAlert.CopyFrom(ChargeAlert);
        }

        public void UpdateSelection()
        {
            StoreItems.Clear();
            // Keeps entries that have both an item and a currency, match the selected category (or
            // All), and contain the search text in the item's name, ignoring case. An empty search
            // matches every entry.
            StoreItems.AddRange(Scene.Envir.Context.GetItems<GameStoreInfo>().Where(x =>
                x.Item != null && x.Currency != null && ((CategoryBox.SelectedItem == StoreCategory.All || x.Category == CategoryBox.SelectedItem) &&
                                                         (string.IsNullOrEmpty(ItemNameSearchEdit.Text) ||
                                                          x.Item.ToString().Contains(ItemNameSearchEdit.Text,
                                                              StringComparison.OrdinalIgnoreCase)))));
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            // Column pitch is a panel's width plus a 10 pixel gap, which is 160 for the 150-wide
            // panels.
            float x = ItemPanels[0].Area.Width + 10;

            // Eight entries fit without scrolling, and each further pair adds one column of
            // scroll. For example, 13 entries give ceil(5 / 2) = 3 columns, so 480. Fewer than
            // eight entries give a negative value, which is clamped to 0.
            StoreListScrollBar.MaxValue = Math.Max(0, (int)Math.Ceiling((StoreItems.Count - 8) / 2F) * x);

            // Whole columns scrolled past skip two entries each, and the remainder shifts the
            // panels left. For example, scroll 250 with pitch 160 gives offset 2 and offX 90.
            int offset = ((int)(StoreListScrollBar.Value / x)) * 2;
            float offX = StoreListScrollBar.Value % x;

            for (int i = 0; i < ItemPanels.Count; i++)
            {
                GameStoreItemControl panel = ItemPanels[i];
                // Panel i goes in column i / 2 and row i % 2. Rows are 185 pixels apart (170
                // height plus 15), and columns follow the pitch.
                panel.X = (int)(10 + (i / 2) * (panel.Width + 10) - offX);
                panel.Y = (int)(20 + (i % 2) * (panel.Height + 15));
                // Panels past the last entry get null, and their UpdateDisplay hides them.
                panel.Item = offset + i >= StoreItems.Count ? null : StoreItems[offset + i];
                // Called even when the entry is unchanged, so stock, cost colour and enabled state
                // follow the latest inventory and balance.
                panel.UpdateDisplay();
            }
        }

        public void UpdateBalance(decimal balance, decimal verifying)
        {
            // The verifying amount is appended in orange only when it is nonzero.
            string verify = verifying != decimal.Zero ? $"   <C=ORANGE>(£ {verifying:n2})</C>" : string.Empty;
            // A positive balance shows red; zero or negative shows lime.
            Color balanceColour = balance > decimal.Zero ? Color.Red : Color.Lime;
            OutstandingLabel.Text = $"<C={balanceColour.ToArgb()}>£ {balance:n2}</C>{verify}";
            // Both parts are made positive before adding, so balance 5 with verifying -3 gives 8.
            // Only both being zero gives zero.
            Balance = Math.Abs(balance) + Math.Abs(verifying);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Balance):
                    // A Balance change redraws only when the Draw or All category is selected.
                    // Other categories keep their panels as they are.
                    switch (CategoryBox.SelectedItem)
                    {
                        case StoreCategory.Draw:
                        case StoreCategory.All:
                            UpdateDisplay();
                            break;
                    }
                    break;
            }
        }

        private void Offset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Scroll changes reposition and reassign the panels without refiltering the entries.
            if (e.PropertyName != nameof(StoreListScrollBar.Value)) return;
            UpdateDisplay();
        }

        private void ItemNameSearchEdit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(ItemNameSearchEdit.Text)) return;
            // Every change to the search text refilters from the database.
            UpdateSelection();
        }

        private void CategoryBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(CategoryBox.SelectedItem)) return;
            // Switching category clears the search text before refiltering, so the new category is
            // not filtered by name.
            ItemNameSearchEdit.Text = string.Empty;
            UpdateSelection();
        }
    }
}
