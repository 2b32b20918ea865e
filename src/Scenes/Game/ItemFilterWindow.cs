/*
 * Builds the pick-up filter window and refills its read-only grid whenever a filter's selection
 * changes or the window is shown. For HuntingLog, the grid shows the distinct drop items of the
 * chosen monster. For any other type, it shows every ItemInfo of that type. Both lists are sorted
 * by their name in the current language. The ore box writes its value straight to the scene's
 * DropFilterOrePurity, which is separate from the grid.
 */
using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.ComponentModel;
using System.Linq;

namespace Game.Scenes.Game
{
    /// <summary>
    /// The pick-up filter: every item of the chosen type (or, for HuntingLog, every drop of the
    /// chosen monster) in a drop-filter grid, where Ctrl+click always picks an item up, right-click
    /// never does, click clears the rule and Shift+click toggles auto-sell (see ItemCellControl).
    /// Ore below the minimum purity is never picked up.
    /// </summary>
    public class ItemFilterWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public DXComboBoxControl<ItemType> TypeFilter { get; }
        public DXComboBoxControl<MonsterInfo> MonsterFilter { get; }
        public DXNumberBox<int> OrePurityBox { get; }
        public ItemGridControl Grid { get; }

        public ItemFilterWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.ItemFilter;
            Footer.IsVisible = false;
            IsVisible = false;

            DXLabelControl typeLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = 15,
                Height = 25,
                TranslationKey = LanguageKey.Type,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            TypeFilter = new DXComboBoxControl<ItemType>(ClientArea)
            {
                X = typeLabel.Area.Right + 5,
                Y = 15,
                Width = 130,
                Height = 25,
            };
            // Nothing is left out, so it can never be chosen as a filter.
            TypeFilter.List.AddItems(Enum.GetValues(typeof(ItemType)).Cast<ItemType>().Where(x => x != ItemType.Nothing));
            TypeFilter.PropertyChanged += FilterChanged;

            MonsterFilter = new DXComboBoxControl<MonsterInfo>(ClientArea)
            {
                X = TypeFilter.Area.Right + 10,
                Y = 15,
                Width = 150,
                Height = 25,
                IsVisible = false,
            };
            // Only monsters with at least one drop are offered, sorted by their name in the
            // current language. This list is built once, when the window is made.
            MonsterFilter.List.AddItems(Scene.Envir.Context.GetItems<MonsterInfo>().Where(x => x.Drops.Count > 0).OrderBy(x => Scene.Envir.Language.GetName(x)));
            MonsterFilter.PropertyChanged += FilterChanged;

            // ListMode makes cell n show the nth item of Items. GridLength 60 only fills the first
            // page, and UpdateItems enlarges it when needed.
            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.DropItem,
                X = 15,
                Y = TypeFilter.Area.Bottom + 10,
                GridWidth = 10,
                GridHeight = 6,
                GridLength = 60,
                ReadOnly = true,
                ListMode = true,
            };

            DXLabelControl oreLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = Grid.Area.Bottom + 10,
                Height = 25,
                Text = $"{Scene.Envir.Language.GetEnumDescription(ItemType.Ore)} {Scene.Envir.Language[LanguageKey.Durability]}",
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            // Accepts values from 0 to 100000.
            OrePurityBox = new DXNumberBox<int>(ClientArea, 0, 100000)
            {
                X = oreLabel.Area.Right + 5,
                Y = oreLabel.Y,
                Width = 80,
            };
            OrePurityBox.PropertyChanged += (_, e) =>
            {
                // Only changes to Value are passed on, so other property changes on the box leave
                // the scene setting alone.
                if (e.PropertyName == nameof(OrePurityBox.Value))
                    Scene.DropFilterOrePurity = OrePurityBox.Value;
            };

            // The client area is sized only after the last control is placed, so it takes in every
            // one of them.
            AutoSetClientWidth();
            AutoSetClientHeight();

            // Chosen last, so FilterChanged finds MonsterFilter and Grid already built. It hides
            // the monster box and fills the grid with weapons.
            TypeFilter.SelectedItem = ItemType.Weapon;
        }

        private void FilterChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both combos share this handler, and both raise "SelectedItem". Picking a monster
            // therefore refreshes the grid too.
            if (e.PropertyName != nameof(TypeFilter.SelectedItem)) return;

            MonsterFilter.IsVisible = TypeFilter.SelectedItem == ItemType.HuntingLog;

            UpdateItems();
        }

        /// <summary>
        /// Fills the grid with the items the filters choose, growing it to fit them all.
        /// </summary>
        public void UpdateItems()
        {
            IEnumerable<ItemInfo> infos;

            // With HuntingLog but no monster chosen, the list is empty. Drops with no item are
            // skipped, and an item dropped in several ways appears once.
            if (TypeFilter.SelectedItem == ItemType.HuntingLog)
                infos = MonsterFilter.SelectedItem?.Drops.Select(x => x.Item).Where(x => x != null).Distinct() ?? Enumerable.Empty<ItemInfo>();
            else
                infos = Scene.Envir.Context.GetItems<ItemInfo>().Where(x => x.Type == TypeFilter.SelectedItem);

            List<ItemInfo> list = infos.OrderBy(x => Scene.Envir.Language.GetName(x)).ToList();

            // Each item's Slot is its place in the sorted list, which matches the cell order
            // ListMode uses.
            Grid.Items.Clear();
            for (int i = 0; i < list.Count; i++)
                Grid.Items.Add(new UserItem(list[i]) { Slot = i });

            // Rounds the count up to whole rows, but never below one page of 60. For example, 73
            // items give (73 + 9) / 10 * 10 = 80, and 12 items give 60. A new GridLength rebuilds
            // the cells empty, so UpdateDisplay must follow to fill them.
            Grid.GridLength = Math.Max(Grid.GridWidth * Grid.GridHeight, (list.Count + Grid.GridWidth - 1) / Grid.GridWidth * Grid.GridWidth);
            Grid.UpdateDisplay();
        }

        public override void Show()
        {
            base.Show();

            // Refilled on every show, so the grid reflects the current item data.
            UpdateItems();
        }
    }
}
