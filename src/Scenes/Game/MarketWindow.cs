/*
 * Market browser with tabs for search, the player's own sell orders, their pre-orders, and
 * history. Each search trigger (Enter in the name box, the button, the pre-order check, a category
 * pick) runs ApplySearch. ApplySearch empties the listings, locks the search controls for 200 ms
 * through SearchTime, and queues a MarketSearch. Scrolling the listings sets NeedUpdate. Process
 * then waits 200 ms and requests only the rows in view that are still null, using
 * MarketGetListings. The Register buttons open the separate sell-order and pre-order windows.
 */
using DXLibrary.Controls;
using Shared;
using Shared.Models;
using Shared.Network.Game;
using System.ComponentModel;
using System.Drawing;
using Shared.Enums;
using Game.Enums;
using DXLibrary.Envir;

namespace Game.Scenes.Game
{
    public partial class MarketWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        public DXListBoxControl<ItemType> SearchCategoryBox { get; set; }

        public DXTextBoxControl ItemNameSearchEdit { get; set; }

        public DXCheckControl PreOrdersCheckEdit { get; set; }

        public DXButtonControl SearchButton { get; set; }

        public DXListBoxControl<UserMarket> MarketListings { get; set; }

        /// <summary>
        /// Records whether the last search asked for pre-orders, copied from the check box when the
        /// search is sent.
        /// </summary>
        public bool PreOrders { get; set; }

        public DXListBoxControl<UserMarket> MarketSellOrders { get; set; }

        public DXButtonControl RegisterSellOrderButton { get; set; }

        public DXLabelControl SellOrderLimitLabel { get; set; }

        public DXListBoxControl<UserMarket> MarketPreOrders { get; set; }

        public DXButtonControl RegisterPreOrderButton { get; set; }

        public DXLabelControl PreOrderLimitLabel { get; set; }

        public DXListBoxControl<MarketHistory> MarketHistory { get; set; }

        public DXTabControl TabControl { get; set; }

        public DXTabPageControl SearchPage { get; set; }

        public DXTabPageControl PreOrdersPage { get; set; }

        public DXTabPageControl SellOrdersPage { get; set; }

        public DXTabPageControl HistoryPage { get; set; }

        /// <summary>
        /// Set by scrolling the listings and cleared by Process once it has asked for the rows in
        /// view.
        /// </summary>
        public bool NeedUpdate;

        /// <summary>
        /// Zero-wait timer for the row fetch. DateTime.MinValue means no wait has started yet;
        /// otherwise the fetch waits until this time.
        /// </summary>
        public DateTime UpdateTime;

        /// <summary>
        /// Search is locked until this time. Process enables the category list and search button
        /// only once game time reaches it.
        /// </summary>
        public DateTime SearchTime;

        #endregion;

        public MarketWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            Footer.IsVisible = false;
            Title.TranslationKey = LanguageKey.Market;

            IsVisible = false;

            TabControl = new DXTabControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Width = 680,
                Height = 540,
            };

            CreateSearchPage();
            CreateSellPage();
            CreatePreOrderPage();
            CreateHistoryPage();

            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        /// <summary>
        /// The search tab: item types on the left, the name search, the pre-order switch and the
        /// search button on top, and the listings found. The listings arrive as a count first;
        /// scrolling marks the rows in view for Process to fetch.
        /// </summary>
        private void CreateSearchPage()
        {
            SearchPage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.Search,
            };

            SearchCategoryBox = new DXListBoxControl<ItemType>(SearchPage, CreateItemTypeListItem)
            {
                X = 10,
                Y = 45,
                Width = 150,
                Height = 440,
                FullItemWidth = true,
            };
            // Every ItemType value is listed as a category, in the enum's declared order.
            SearchCategoryBox.AddItems(Enum.GetValues(typeof(ItemType)).Cast<ItemType>());
            SearchCategoryBox.PropertyChanged += SearchCategoryBox_PropertyChanged;

            ItemNameSearchEdit = new DXTextBoxControl(SearchPage)
            {
                X = SearchCategoryBox.Area.Right + 10,
                Y = 10,
                Width = 200,
                Height = 25,
            };
            ItemNameSearchEdit.TextBox.KeyPress += ItemNameSearchEdit_KeyPress;

            SearchButton = new DXButtonControl(SearchPage)
            {
                X = ItemNameSearchEdit.Area.Right + 10,
                Y = 10,
                Width = 80,
                Height = 25,
                LabelTranslationKey = LanguageKey.Search,
            };
            SearchButton.MouseClick += SearchButton_MouseClick;

            PreOrdersCheckEdit = new DXCheckControl(SearchPage)
            {
                X = SearchButton.Area.Right + 15,
                Y = 13,
                LabelTranslationKey = LanguageKey.MarketPreOrderButton,
            };
            PreOrdersCheckEdit.PropertyChanged += PreOrdersCheckEdit_PropertyChanged;

            MarketListings = new DXListBoxControl<UserMarket>(SearchPage, CreateBuyListItem)
            {
                X = SearchCategoryBox.Area.Right + 10,
                Y = SearchCategoryBox.Y,
                Width = -(SearchCategoryBox.Area.Right + 20),
                WidthPercent = 1F,
                Height = SearchCategoryBox.Height,
                FullItemWidth = true,
                ArrayMode = true,
            };
            // Any scroll marks the visible rows for fetching. The request itself is made later in
            // Process.
            MarketListings.ScrollBar.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(DXScrollBarControl.Value)) NeedUpdate = true;
            };
        }

        private void CreateSellPage()
        {
            SellOrdersPage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.MarketSellOrderButton,
            };

            DXLabelControl sellOrders = new DXLabelControl(SellOrdersPage)
            {
                Height = 30,
                X = 15,
                Y = 10,
                TranslationKey = LanguageKey.MarketSellOrderButton,
                FontSize = 16F,
                FontColour = Color.Cornsilk,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            RegisterSellOrderButton = new DXButtonControl(SellOrdersPage)
            {
                X = -10,
                XPercent = 1F,
                XPivot = 1F,
                Y = 10,
                Height = 25,
                Width = 105,
                Index = 13,
                Slice = new DXSlice(10),
                LabelTranslationKey = LanguageKey.Register
            };

            // The sell order window also opens and positions the inventory when shown.
            RegisterSellOrderButton.MouseClick += (a, b) =>
            {
                Scene.MarketSellOrderWindow.Show();
            };

            SellOrderLimitLabel = new DXLabelControl(SellOrdersPage)
            {
                X = RegisterSellOrderButton.Area.Left - 5,
                Y = RegisterSellOrderButton.Y,
                Height = 25,
                XPivot = 1,
                FontColour = Color.White,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                TranslationKey = LanguageKey.MarketSellOrderCountLabel,
                TranslationParameters = [0, 0],
            };

            // Rows here cancel the player's sell order when clicked, while search rows buy.
            MarketSellOrders = new DXListBoxControl<UserMarket>(SellOrdersPage, (p) => new MarketListItem(p, Scene)
            {
                ClickAction = MarkerListItemAction.CancelSellOrder
            })
            {
                X = 10,
                Y = MarketListings.Y,
                Width = -20,
                WidthPercent = 1F,
                Height = SearchCategoryBox.Area.Height,
                FullItemWidth = true,
            };
        }

        private void CreatePreOrderPage()
        {
            PreOrdersPage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.MarketPreOrderButton,
            };

            DXLabelControl preOrders = new DXLabelControl(PreOrdersPage)
            {
                Height = 30,
                X = 15,
                Y = 10,
                TranslationKey = LanguageKey.MarketPreOrderButton,
                FontSize = 16F,
                FontColour = Color.Cornsilk,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            RegisterPreOrderButton = new DXButtonControl(PreOrdersPage)
            {
                X = -10,
                XPercent = 1F,
                XPivot = 1F,
                Y = 10,
                Height = 25,
                Width = 105,
                Index = 13,
                Slice = new DXSlice(10),
                LabelTranslationKey = LanguageKey.Register
            };

            RegisterPreOrderButton.MouseClick += (a, b) =>
            {
                // The pre-order window is expanded before it is shown.
                Scene.MarketPreOrderWindow.Expand();
                Scene.MarketPreOrderWindow.Show();
            };

            PreOrderLimitLabel = new DXLabelControl(PreOrdersPage)
            {
                X = RegisterSellOrderButton.Area.Left - 5,
                Y = RegisterSellOrderButton.Y,
                Height = 25,
                XPivot = 1,
                FontColour = Color.White,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                TranslationKey = LanguageKey.MarketSellOrderCountLabel,
                TranslationParameters = [0, 0],
            };

            // Rows on this tab cancel a buy order when clicked.
            MarketPreOrders = new DXListBoxControl<UserMarket>(PreOrdersPage, (p) => new MarketListItem(p, Scene)
            {
                ClickAction = MarkerListItemAction.CancelBuyOrder
            })
            {
                X = 10,
                Y = MarketListings.Y,
                Width = -20,
                WidthPercent = 1F,
                Height = SearchCategoryBox.Area.Height,
                FullItemWidth = true,
            };
        }

        private void CreateHistoryPage()
        {
            HistoryPage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.MarketHistoryButton,
            };

            DXLabelControl historyLabel = new DXLabelControl(HistoryPage)
            {
                Height = 30,
                X = 15,
                Y = 10,
                TranslationKey = LanguageKey.MarketHistoryButton,
                FontSize = 16F,
                FontColour = Color.Cornsilk,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            MarketHistory = new DXListBoxControl<MarketHistory>(HistoryPage, (p) => new MarketHistoryListItem(p, Scene))
            {
                X = 10,
                Y = MarketPreOrders.Y,
                Width = -20,
                WidthPercent = 1F,
                Height = MarketPreOrders.Height,
                FullItemWidth = true,
            };
        }

        private void ApplySearch()
        {
            // Clearing NeedUpdate and UpdateTime drops any row fetch still pending from the
            // previous results.
            NeedUpdate = false;
            UpdateTime = DateTime.MinValue;

            MarketListings.ItemsArray = Array.Empty<UserMarket>();
            // Blocks another search for 200 ms of game time. Process re-enables the controls once
            // it passes.
            SearchTime = Manager.GameTime.AddMilliseconds(200);

            PreOrders = PreOrdersCheckEdit.Checked;

            // The request carries the selected category, the typed name and the pre-order flag
            // together.
            Scene.Envir.Enqueue(new MarketSearch 
            { 
                ItemType = SearchCategoryBox.SelectedItem ,
                ItemName = ItemNameSearchEdit.Text,
                PreOrders = PreOrdersCheckEdit.Checked
            });

            // Refreshes the scroll bars and rows so the emptied listings show at once.
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            MarketListings.UpdateScrollBar();
            MarketListings.UpdateDisplay();

            MarketSellOrders.UpdateScrollBar();
            MarketSellOrders.UpdateDisplay();

            MarketPreOrders.UpdateScrollBar();
            MarketPreOrders.UpdateDisplay();
        }

        /// <summary>
        /// Searching is gated on SearchTime every frame. The listings fetch runs only after a
        /// scroll has set NeedUpdate.
        /// </summary>
        public override void Process()
        {
            base.Process();

            SearchCategoryBox.IsEnabled = Manager.GameTime >= SearchTime;
            SearchButton.IsEnabled = Manager.GameTime >= SearchTime;

            if (!NeedUpdate)
            {
                return;
            }

            // The first frame after a scroll starts a 200 ms wait. Further scrolls inside the wait
            // do not restart it, because UpdateTime is already set.
            if (UpdateTime == DateTime.MinValue)
            {
                UpdateTime = Manager.GameTime.AddMilliseconds(200);
                return;
            }

            if (Manager.GameTime < UpdateTime)
            {
                return;
            }

            UpdateTime = DateTime.MinValue;
            NeedUpdate = false;

            // Only rows in view are checked. For example, CurrentIndex 10, DisplayCount 12 and
            // Count 15 check rows 10 to 14, stopping at Count.
            int start = MarketListings.CurrentIndex;

            List<int> indexes = [];

            for (int i = start; i < start + MarketListings.DisplayCount; i++)
            {
                if (i < 0)
                {
                    continue;
                }

                if (i >= MarketListings.Count)
                {
                    break;
                }

                // Only rows not yet filled are requested, so rows already fetched are not asked
                // for again.
                if (MarketListings[i] == null)
                {
                    indexes.Add(i);
                }
            }

            // No request is sent when every visible row is already filled.
            if (indexes.Count > 0)
            {
                Scene.Envir.Enqueue(new MarketGetListings { Indexes = indexes });
            }
        }

        public override void Show()
        {
            base.Show();

            // Opening the window searches again only when the lockout has passed, so a quick
            // reopen does not send a second search.
            if (SearchButton.IsEnabled)
            {
                ApplySearch();
            }

            Scene.WindowOpened(WindowType.MarketWindow);
        }

        private IDXListBoxItem<ItemType> CreateItemTypeListItem(DXControl p)
        {
            return new ItemTypeListItem(p, Scene);
        }

        private IDXListBoxItem<UserMarket> CreateBuyListItem(DXControl p)
        {
            return new MarketListItem(p, Scene)
            {
                ClickAction = MarkerListItemAction.BuyItem
            };
        }

        /// <summary>
        /// Enter runs the search. Handled stops the text box from processing the key.
        /// </summary>
        private void ItemNameSearchEdit_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar != '\r')
            {
                return;
            }

            e.Handled = true;
            ApplySearch();
        }

        private void SearchButton_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ApplySearch();
        }

        private void PreOrdersCheckEdit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DXCheckControl.Checked))
            {
                return;
            }

            ApplySearch();
        }

        /// <summary>
        /// The category list signals a change through "SelectedItem". Picking a category clears the
        /// name filter and searches by category alone.
        /// </summary>
        private void SearchCategoryBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "SelectedItem")
            {
                return;
            }

            ItemNameSearchEdit.Text = string.Empty;
            ApplySearch();
        }
    }
}
