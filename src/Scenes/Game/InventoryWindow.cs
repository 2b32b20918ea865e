/*
 * Builds the player's inventory window: a 40-cell item grid with an auto-sort toggle, an item
 * filter button, gold and fame readouts and a space bar. It also answers queries other screens ask
 * before trading or crafting. Quantity checks add up the Amount of stacks in Grid.Items. Gold,
 * game gold and fame are read from the scene's balances instead of the grid. The auto-sort
 * checkbox keeps the saved setting and the grid's AutoSort in step through a PropertyChanged
 * handler.
 */
using System;
using System.Linq;
using Shared.Enums;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared.DbModels;
using Shared.Models;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public class InventoryWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        public ItemGridControl Grid { get; }

        public DXImageControl GoldBackground { get; set; }
        public DXLabelControl GoldLabel { get; set; }
        public DXImageControl FameBackground { get; set; }
        public DXLabelControl FameLabel { get; set; }

        public DXImageControl InventorySpaceBackground { get; set; }

        public DXCroppedImageControl InventorySpaceBar { get; set; }

        public DXCheckControl AutoSort { get; set; }

        public DXButtonControl ItemFilter { get; set; }

        #endregion

        #region Controls

        public InventoryWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Inventory;
            Footer.IsVisible = false;

            IsVisible = false;

            // Pivots and percents of zero anchor the window by its top-left corner to the top-left
            // of its parent.
            XPivot = 0f;
            XPercent = 0f;
            YPivot = 0f;
            YPercent = 0f;

            ItemFilter = new DXButtonControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Width = 120,
                Height = 25,
                LabelTranslationKey = LanguageKey.ItemFilter,
                TranslationKey = LanguageKey.ItemFilterInfo,
                Index = 13,
                Slice = new DXSlice(10),
            };

            // Uses the scene passed to the constructor to open or close the separate item filter
            // window.
            ItemFilter.MouseClick += (a, b) => scene.ItemFilterWindow.Toggle();

            // Checkbox and grid both start from the same saved setting, so they agree before the
            // first click.
            AutoSort = new DXCheckControl(ClientArea)
            {
                X = -15,
                Y = 15,
                XPivot = 1f,
                XPercent = 1f,
                Height = 25,
                LabelTranslationKey = LanguageKey.AutoSort,
                Checked = Scene.Envir.Settings.AutoSortInventory,
            };

            // GridLength 40 is the number of item cells the inventory has; the space bar and
            // CanGainItem both use it as capacity.
            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.Inventory,
                X = 15,
                Y = AutoSort.Area.Bottom + 5,
                GridWidth = 10,
                GridHeight = 5,
                GridLength = 40,
                AutoSort = Scene.Envir.Settings.AutoSortInventory,
            };

            // Gold row is placed 10 px under the grid, and the fame row is placed 10 px under the
            // gold row.
            this.GoldBackground = new DXImageControl(this.ClientArea)
            {
                X = Grid.X,
                Y = Grid.Y + Grid.Area.Height + 10,
                Index = 55
            };

            DXImageControl goldImage = new DXImageControl(this.GoldBackground)
            {
                X = 1,
                Y = 1,
                Width = 18,
                Height = 15,
                Library = Scene.Envir.GetLibrary(DXImageFile.MixedItems),
                Index = scene.Envir.GoldItemInfo.DefaultImage,
                Hint = scene.Envir.GoldItemInfo.ToString()
            };

            this.GoldLabel = new DXLabelControl(this.GoldBackground)
            {
                X = 25,
                YPivot = 0.5F,
                YPercent = 0.5F,
                Text = "0",
                IsInteractable = false
            };

            this.FameBackground = new DXImageControl(this.ClientArea)
            {
                X = GoldBackground.X,
                Y = GoldBackground.Area.Bottom + 10,
                Index = 55
            };

            DXImageControl fameImage = new DXImageControl(this.FameBackground)
            {
                X = 1,
                Y = 1,
                Width = 18,
                Height = 15,
                Library = Scene.Envir.GetLibrary(DXImageFile.MixedItems),
                Index = scene.Envir.FameItemInfo.DefaultImage,
                Hint = scene.Envir.FameItemInfo.ToString()
            };

            this.FameLabel = new DXLabelControl(this.FameBackground)
            {
                X = 25,
                YPivot = 0.5F,
                YPercent = 0.5F,
                Text = "0",
                IsInteractable = false
            };

            // Right-aligned 15 px from the client edge on the same Y as the gold row.
            this.InventorySpaceBackground = new DXImageControl(this.ClientArea)
            {
                XPercent = 1f,
                XPivot = 1f,
                X = -15,

                Y = GoldBackground.Y,
                Index = 56
            };

            // Bar scale runs from zero to the grid's cell count.
            this.InventorySpaceBar = new DXCroppedImageControl(this.InventorySpaceBackground, Orientation.Horizontal)
            {
                X = 23,
                Y = 3,
                Index = 57,
                Format = "{3:n0}",
                MaxValue = Grid.GridLength,
            };

            // Hook AutoSort changed so we can save the setting
            AutoSort.PropertyChanged += (_, e) =>
            {
                // Other property changes are ignored. A Checked change is written to the settings
                // and to the grid so both stay in step.
                if (e.PropertyName == nameof(AutoSort.Checked))
                {
                    Scene.Envir.Settings.AutoSortInventory = AutoSort.Checked;
                    Grid.AutoSort = AutoSort.Checked;
                }
            };

            AutoSetClientWidth();
            AutoSetClientHeight();
        }
        
        #endregion

        /// <summary>
        /// Works for currencies as well as items, because GetAmount returns the scene balance for
        /// gold, game gold and fame.
        /// </summary>
        public bool HasItem(ItemInfo info, long amount)
        {
            return GetAmount(info) >= amount;
        }

        /// <summary>
        /// Subtracts each matching stack from the needed amount and stops as soon as it reaches
        /// zero. For example, needing 5 with stacks of 3 and 4 leaves 2 and then -2, so it returns
        /// true. With no matching item it returns false even when amount is 0 or less.
        /// </summary>
        public bool HasCollectionItem(CollectionTargetInfo target, long amount = 1)
        {
            foreach (var item in Grid.Items)
            {
                if (target.MatchesUserItem(item))
                {
                    amount -= item.Amount;
                    if (amount <= 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the total amount of a particular item, or the currency balance for gold, game gold and fame.
        /// </summary>
        public long GetAmount(ItemInfo info)
        {
            if (info.Effect == ItemEffect.Gold)
                return Scene.Gold;
            if (info.Effect == ItemEffect.GameGold)
                return Scene.GameGold;
            if (info.Effect == ItemEffect.Fame)
                return Scene.Fame;

            // Non-currency items sum the Amount of every stack whose Info equals the given info;
            // no stacks gives 0.
            return Grid.Items.Where(x => x.Info == info).Sum(x => x.Amount);
        }

        /// <summary>
        /// Sorting by Amount first returns the smallest matching stack; the result is null when
        /// nothing matches.
        /// </summary>
        public UserItem GetMarketItem(UserItem item)
        {
            return Grid.Items.OrderBy(x => x.Amount).FirstOrDefault(x => x.IsMatch(item, true));
        }

        /// <summary>
        /// Gold returns true without any space check. Otherwise any free cell is enough. When the
        /// grid is full, the free room in partially filled matching stacks must cover the whole
        /// amount. For example, 10 items against stacks of 15/20 and 18/20 find room for 7 and
        /// return false.
        /// </summary>
        public bool CanGainItem(UserItem fromItem)
        {
            // gold option
            if (fromItem.Info.Effect == ItemEffect.Gold)
                return true;


            if (Grid.Items.Count < Grid.GridLength)
                return true;

            var amount = fromItem.Amount;
            foreach (var item in Grid.Items)
            {
                if (item.Amount < item.Info.StackSize && fromItem.IsMatch(item, true))
                {
                    amount -= item.Info.StackSize - item.Amount;

                    if (amount <= 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tells the scene the inventory opened, after the base class has made the window visible.
        /// </summary>
        public override void Show()
        {
            base.Show();

            Scene.WindowOpened(WindowType.InventoryBox);
        }

    }
}
