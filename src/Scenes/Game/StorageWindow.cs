using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    /// <summary>
    /// The character's storage: a grid of stored items, how full it is, and a quick-store button
    /// that moves the inventory's loot (everything but potions and scrolls) into storage.
    /// </summary>
    public class StorageWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public ItemGridControl Grid { get; }

        public DXCheckControl AutoSort { get; }

        public DXButtonControl QuickStoreButton { get; }

        public DXImageControl StorageSpaceBackground { get; }

        public DXCroppedImageControl StorageSpaceBar { get; }

        public StorageWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Storage;
            Footer.IsVisible = false;
            IsVisible = false;

            XPivot = 1f;
            XPercent = 1f;
            YPivot = 0f;
            YPercent = 0f;

            QuickStoreButton = new DXButtonControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Width = 120,
                Height = 25,
                LabelTranslationKey = LanguageKey.Store,
                Index = 13,
                Slice = new DXSlice(10),
            };
            QuickStoreButton.MouseClick += (o, e) => QuickStore();

            AutoSort = new DXCheckControl(ClientArea)
            {
                X = -15,
                Y = 15,
                XPivot = 1f,
                XPercent = 1f,
                Height = 25,
                LabelTranslationKey = LanguageKey.AutoSort,
                Checked = Scene.Envir.Settings.AutoSortStorage,
            };

            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.Storage,
                X = 15,
                Y = QuickStoreButton.Area.Bottom + 5,
                GridWidth = 10,
                GridHeight = 7,
                GridLength = 100,
                AutoSort = Scene.Envir.Settings.AutoSortStorage,
            };

            AutoSort.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(AutoSort.Checked)) return;

                Scene.Envir.Settings.AutoSortStorage = AutoSort.Checked;
                Grid.AutoSort = AutoSort.Checked;
            };

            StorageSpaceBackground = new DXImageControl(ClientArea)
            {
                XPercent = 1f,
                XPivot = 1f,
                X = -15,
                Y = Grid.Area.Bottom + 10,
                Index = 56
            };

            StorageSpaceBar = new DXCroppedImageControl(StorageSpaceBackground, Orientation.Horizontal)
            {
                X = 23,
                Y = 3,
                Index = 57,
                Format = "{3:n0}",
                MaxValue = Grid.GridLength,
            };

            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        /// <summary>
        /// The smallest stored stack that matches the item, so larger stacks stay whole.
        /// </summary>
        public UserItem GetMarketItem(UserItem item)
        {
            return Grid.Items.OrderBy(x => x.Amount).FirstOrDefault(x => x.IsMatch(item, true));
        }

        /// <summary>
        /// Sends one move per unlocked inventory item other than potions and scrolls (what the
        /// belt and quick keys use). Each goes onto a stored stack of the same item with room, or
        /// into the next free cell; cells taken by earlier moves in the same pass are not reused,
        /// and nothing more is sent once storage is full.
        /// </summary>
        public void QuickStore()
        {
            HashSet<int> taken = new HashSet<int>(Grid.Items.Select(x => x.Slot));

            foreach (UserItem item in Scene.InventoryWindow.Grid.Items.ToList())
            {
                if (item.Info == null || item.IsLocked || Scene.LockedItems.Contains(item.Id)) continue;
                if (item.Info.Type is ItemType.Potion or ItemType.Scroll) continue;

                UserItem stack = Grid.Items.FirstOrDefault(x => x.Info == item.Info && x.Amount + item.Amount <= x.Info.StackSize && x.IsMatch(item, true));

                int slot;
                if (stack != null)
                    slot = stack.Slot;
                else
                {
                    slot = 0;
                    while (taken.Contains(slot)) slot++;
                    if (slot >= Grid.GridLength) return;
                    taken.Add(slot);
                }

                Scene.Envir.Enqueue(new ItemMove { GridFrom = GridType.Inventory, GridTo = GridType.Storage, ItemId = item.Id, Amount = item.Amount, SlotTo = slot });
            }
        }

        public override void Show()
        {
            base.Show();

            Scene.InventoryWindow.Show();
        }
    }
}
