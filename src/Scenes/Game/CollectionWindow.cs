/*
 * Runs the collection browser. The constructor fills the category and stat choices from the
 * collection data and hooks every filter to UpdateDisplay, which rebuilds the list, the
 * completed/total progress and the bonus text. UpdateAllCollections and UpdateCollections set the
 * HasItem flags on targets and collections from InventoryWindow.HasCollectionItem, then redraw,
 * because the list's sort order reads those flags. CanCollectItem reports whether an item fits any
 * of its targets.
 */
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public class CollectionWindow : DXWindowControl
    {
        public DXComboBoxControl<StatType> FilterComboBox;
        public DXLabelControl StatsLabel;
        public DXTextBoxControl SearchTextBox;
        public DXListBoxControl<CollectionInfo> CollectionListBox;
        public DXLabelControl ProgressLabel;

        public GameScene Scene { get; }

        public DXListBoxControl<ItemType> CategoryBox { get; set; }

        /// <summary>
        /// Categories on the left ((ItemType)100 lists every category), the stat filter
        /// ((StatType)30000000 is any stat), search box, collections and progress in the middle,
        /// and the bonus stats of completed collections on the right. Any filter change redraws.
        /// </summary>
        public CollectionWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Collection;
            Footer.IsVisible = false;
            IsVisible = false;

            CategoryBox = new DXListBoxControl<ItemType>(ClientArea, p => new CollectionCategoryListItem(p, Scene))
            {
                X = 10,
                Y = 10,
                Width = 140,
                Height = 400,
                FullItemWidth = true,
            };
            // The all-categories entry comes first. The other entries are the distinct item types
            // that collection targets point at, in enum order, so a type that no target uses never
            // appears.
            CategoryBox.AddItem((ItemType)100);
            CategoryBox.AddItems(Scene.Envir.Context.GetItems<CollectionTargetInfo>().Where(x => x.Item != null).Select(x => x.Item.Type).Distinct().OrderBy(x => x));
            // This is set before the handler below is attached, so building the window does not
            // trigger a redraw.
            CategoryBox.SelectedItem = (ItemType)100;
            CategoryBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(CategoryBox.SelectedItem)) UpdateDisplay();
            };

            FilterComboBox = new DXComboBoxControl<StatType>(ClientArea)
            {
                X = CategoryBox.Area.Right + 10,
                Y = 10,
                Width = 160,
                Height = 25,
            };
            FilterComboBox.List.AddItem((StatType)30000000);
            // Only stat types that some collection grants are offered, without duplicates and in
            // enum order.
            FilterComboBox.List.AddItems(Scene.Envir.Context.GetItems<CollectionInfo>().Select(x => x.StatType).Distinct().OrderBy(x => x));
            FilterComboBox.SelectedItem = (StatType)30000000;
            FilterComboBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(FilterComboBox.SelectedItem)) UpdateDisplay();
            };

            SearchTextBox = new DXTextBoxControl(ClientArea)
            {
                X = FilterComboBox.Area.Right + 10,
                Y = 10,
                Width = 190,
                Height = 25,
            };
            SearchTextBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(SearchTextBox.Text)) UpdateDisplay();
            };

            // The list spans from the filter box to the right edge of the search box. It is 70
            // shorter than the category list: with a category height of 400, it runs from y 45 to
            // 375, leaving room for the progress label at 385.
            CollectionListBox = new DXListBoxControl<CollectionInfo>(ClientArea, p => new CollectionInfoListItem(p, Scene))
            {
                X = FilterComboBox.X,
                Y = FilterComboBox.Area.Bottom + 10,
                Width = SearchTextBox.Area.Right - FilterComboBox.X,
                Height = CategoryBox.Height - 70,
                FullItemWidth = true,
            };

            // The parameters are the completed count and the total count of the listed
            // collections. Both stay 0 until the first UpdateDisplay.
            ProgressLabel = new DXLabelControl(ClientArea)
            {
                X = CollectionListBox.X,
                Y = CollectionListBox.Area.Bottom + 10,
                TranslationKey = LanguageKey.NoticeLengthText,
                TranslationParameters = new object[] { 0, 0 },
            };

            StatsLabel = new DXLabelControl(ClientArea)
            {
                X = CollectionListBox.Area.Right + 10,
                Y = 10,
                MaxWidth = 180,
            };

            // The width extends 190 past the stats label's left edge, which is its 180 maximum
            // width plus a 10 margin.
            SetClientSize(StatsLabel.X + 190, CategoryBox.Area.Bottom + 10);
        }

        /// <summary>
        /// Applies the category, stat and search filters to every CollectionInfo, then sorts the
        /// result and refreshes the progress and bonus text. It returns at once while the window is
        /// hidden.
        /// </summary>
        public void UpdateDisplay()
        {
            if (!IsVisible)
                return;

            List<CollectionInfo> cols = new();

            foreach (CollectionInfo col in Scene.Envir.Context.GetItems<CollectionInfo>())
            {
                bool validCat = false;
                // For a specific category, a collection qualifies when at least one target's item
                // has that type. Targets without an item are skipped.
                if (CategoryBox.SelectedItem == (ItemType)100)
                {
                    validCat = true;
                }
                else
                {
                    foreach (var target in col.Targets)
                    {
                        if (target.Item != null)
                        {
                            if (target.Item.Type == CategoryBox.SelectedItem)
                            {
                                validCat = true;
                                break;
                            }
                        }
                    }
                }

                if(validCat)
                {
                    if (FilterComboBox.SelectedItem == (StatType)30000000 || col.StatType == FilterComboBox.SelectedItem)
                    {
                        // An empty box applies no search. Integer text is treated as a level
                        // search: a collection stays only if some target has a Level stat equal to
                        // that number, and name matches are ignored. So typing 40 drops a
                        // collection whose name contains 40 unless one of its targets has a Level
                        // stat of 40.
                        if (!string.IsNullOrEmpty(SearchTextBox.Text))
                        {
                            bool nameMatch = col.CollectionName.Contains(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase);
                            if (!int.TryParse(SearchTextBox.Text, out var level))
                            {
                                if (!nameMatch && !col.Targets.Any(t => (t.Item != null && Scene.Envir.Language.GetName(t.Item).Contains(SearchTextBox.Text, StringComparison.OrdinalIgnoreCase))))
                                    continue;
                            }
                            else if (!col.Targets.Any(t => t.Stats.Any(s => s.StatType == StatType.Level && s.Value == level)))
                                continue;
                        }

                        cols.Add(col);
                    }
                }
            }

            // Incomplete collections come before complete ones. Within each group, collections
            // with HasItem come first, then they are ordered by Order. For example: incomplete
            // without items at Order 1, incomplete with HasItem at Order 5, and complete at Order
            // 0 end up in the order 5, 1, 0.
            cols.Sort((x,y) =>
            {
                if (x.Complete && !y.Complete)
                    return 1;
                if (!x.Complete && y.Complete)
                    return -1;

                if (x.HasItem && !y.HasItem)
                    return -1;
                if (!x.HasItem && y.HasItem)
                    return 1;

                return x.Order.CompareTo(y.Order);
            });

            CategoryBox.UpdateDisplay();
            CollectionListBox.ClearItems();
            CollectionListBox.AddItems(cols);
            CollectionListBox.UpdateDisplay();
            // These counts cover only the filtered list, so searching changes the progress shown.
            ProgressLabel.TranslationParameters = new object[] { cols.Count(c => c.Complete), cols.Count };

            // The bonuses come from every complete collection, not just the listed ones, so the
            // filters never change this panel.
            Stats stats = new(Scene.Envir.Context.GetItems<CollectionInfo>().Where(x => x.Complete));
            stats.UpdatePairStats();

            string statsToShow = string.Empty;

            // Each stat's header text goes on its own line, and stats with empty text are skipped.
            foreach (var stat in stats.Values)
            {
                string text = stats.GetHeaderValue(Scene.Envir.Language, stat.Key);
                if (!string.IsNullOrEmpty(text))
                {
                    if (!string.IsNullOrEmpty(statsToShow))
                        statsToShow += Environment.NewLine;
                    statsToShow += text;
                }
            }

            StatsLabel.Text = statsToShow;

            Scene.MenuWindow?.UpdateDisplay();
        }

        /// <summary>
        /// Rebuilds every flag from scratch. Each target is reset to false and set again only when
        /// it has an item and a collection and neither is complete, so finished targets lose any
        /// stale flag.
        /// </summary>
        public void UpdateAllCollections()
        {
            foreach (var target in Scene.Envir.Context.GetItems<CollectionTargetInfo>())
            {
                target.HasItem = false;
                if (target.Item != null && target.Collection != null && !target.Complete && !target.Collection.Complete)
                {
                    target.HasItem = Scene.InventoryWindow.HasCollectionItem(target);
                }
            }

            // Complete collections keep whatever HasItem they had. An incomplete collection gets
            // it when any of its incomplete targets has it.
            foreach (var collection in Scene.Envir.Context.GetItems<CollectionInfo>())
            {
                if (collection.Complete) continue;

                collection.HasItem = collection.Targets.Any(t => t != null && !t.Complete && t.HasItem);
            }

            UpdateDisplay();
            Scene.MenuWindow.UpdateDisplay();
        }

        /// <summary>
        /// Does the same work as UpdateAllCollections, but only for the targets of this item's
        /// info. It redraws only if some target's flag actually flipped.
        /// </summary>
        public void UpdateCollections(UserItem item)
        {
            bool changed = false;
            foreach (var target in item.Info.CollectionTargets)
            {
                if (target.Collection != null)
                {
                    // A finished target or collection cannot take items, so a leftover flag is
                    // cleared and counted as a change.
                    if (target.Complete || target.Collection.Complete)
                    {
                        if (target.HasItem)
                        {
                            target.HasItem = false;
                            changed = true;
                        }
                    }
                    else
                    {
                        // Asks the inventory again rather than relying on this one item, so losing
                        // one copy while another matching copy remains keeps the flag true.
                        if (target.MatchesUserItem(item))
                        {
                            var prevHas = target.HasItem;
                            target.HasItem = Scene.InventoryWindow.HasCollectionItem(target);
                            if(prevHas != target.HasItem)
                                changed = true;
                        }
                    }
                }
            }

            // Collection flags are recomputed in a second pass, after all of this item's target
            // flags are settled.
            foreach (var target in item.Info.CollectionTargets)
            {
                if (target.Collection != null && !target.Collection.Complete)
                {
                    target.Collection.HasItem = target.Collection.Targets.Any(t => t != null && !t.Complete && t.HasItem);
                }
            }
                
            if(changed)
            {
                UpdateDisplay();
                Scene.MenuWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Returns true as soon as one target of the item's info matches the item. Completion is
        /// not checked, and an info with no targets gives false.
        /// </summary>
        public bool CanCollectItem(UserItem item)
        {
            foreach (var target in item.Info.CollectionTargets)
            {
                if (target.MatchesUserItem(item))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Redraws on opening, because UpdateDisplay skips all work while the window is hidden.
        /// </summary>
        public override void Show()
        {
            base.Show();

            Scene.WindowOpened(WindowType.CollectionWindow);

            UpdateDisplay();
        }
    }
}
