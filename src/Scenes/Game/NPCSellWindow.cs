/*
 * Builds the sell window and the logic that chooses which inventory items to auto-sell. Grid holds
 * copies of inventory items carrying the amount to sell. The confirm button sends each entry's Id
 * and amount as one NPCItemSell request and clears the grid, and UpdateTotal shows half the price
 * of the selected stacks. AutoSelect fills the grid using the broader ShouldSkipForAutoSell rules.
 * HasAutoSellItems and GetAutoSellItems apply the stricter ShouldSkipForTownAutoSell rules to the
 * inventory without touching the grid. All three first set aside the amounts that the AutoTown buy
 * list wants to keep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.DbModels;
using Shared.Models;
using Shared.Enums;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class NPCSellWindow : DXWindowControl
    {
        #region Scene

        public GameScene Scene { get; }

        #endregion

        #region ItemGrid

        public ItemGridControl Grid;

        #endregion

        #region TotalCostLabel

        public DXLabelControl TotalCostLabel;

        #endregion
        
        #region GoldIcon

        public DXImageControl GoldIcon;

        #endregion

        #region ConfirmButton

        public DXButtonControl ConfirmButton;
        #endregion

        #region AutoSelectButton
        
        public DXButtonControl AutoSelectButton;

        #endregion
        
        /// <summary>
        /// Pinned to the top-left, cannot be moved and starts hidden. The select button sits
        /// top-right, and the grid, captions, total box and sell button are stacked below it in
        /// creation order.
        /// </summary>
        public NPCSellWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            
            Title.TranslationKey = LanguageKey.NPC_Sell;
            XPivot = 0;
            YPivot = 0;
            XPercent = 0;
            YPercent = 0;
            CanMove = false;
            CloseButton.IsVisible = false;
            Footer.IsVisible = false;
            IsVisible = false;
            
            AutoSelectButton = new DXButtonControl(ClientArea)
            {
                Y = 15f,
                X = -15f,
                XPivot = 1f,
                XPercent = 1f,
                Width = 125f,
                Height = 25f,
                LabelTranslationKey = LanguageKey.Select
            };
            // AutoSelect adds to whatever is already in the grid rather than replacing it.
            AutoSelectButton.MouseClick += (o, e) => AutoSelect();
            
            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.NPCSell,
                X = 15f,
                Y = AutoSelectButton.Area.Bottom + 10f,
                GridWidth = 7,
                GridHeight = 5,
                GridLength = 60,
                LinkedGrid = true,
            };

            DXLabelControl totalSaleLabel = new DXLabelControl(ClientArea)
            {
                X = Grid.Area.Left,
                Y = Grid.Area.Bottom + 10f,
                TranslationKey = LanguageKey.Total,
                FontColour = Title.FontColour
            };
            
            DXLabelControl costLabel = new DXLabelControl(ClientArea)
            {
                X = totalSaleLabel.X,
                Width = 75f,
                Y = totalSaleLabel.Area.Bottom + 10f,
                BorderColour = System.Drawing.Color.Gray,
                Height = 25f,
                TextXPercent = 0.95f,
                TextXPivot = 1f,
                TextYPivot = 0.5f,
                TextYPercent = 0.5f,
                TranslationKey = LanguageKey.Cost,
            };

            // Starts one pixel inside the cost caption's right edge and spans the rest of the grid
            // width.
            TotalCostLabel = new DXLabelControl(ClientArea)
            {
                X = costLabel.Width + costLabel.X - 1f,
                Width = Grid.Area.Width - costLabel.Width,
                Y = costLabel.Y,
                BorderColour = System.Drawing.Color.Gray,
                Height = 25f,
                TextXPivot = 0.5f,
                TextXPercent = 0.5f,
                TextYPivot = 0.5f,
                TextYPercent = 0.5f,
                Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> 0",
                BackColour = System.Drawing.Color.Black
            };
            
            ConfirmButton = new DXButtonControl(ClientArea)
            {
                Y = TotalCostLabel.Y + TotalCostLabel.Height + 10f,
                X = -15f,
                XPivot = 1f,
                XPercent = 1f,
                Width = TotalCostLabel.Width,
                Height = 25f,
                LabelTranslationKey = LanguageKey.Sell
            };
            ConfirmButton.MouseClick += ConfirmButtonOnMouseClick;

            AutoSetClientWidth();
            AutoSetClientHeight();
        }
        
        private void ConfirmButtonOnMouseClick(object sender, MouseEventArgs e)
        {
            // An empty grid sends nothing. Otherwise each entry's Id goes out with its own Amount,
            // which can be smaller than the inventory stack when AutoSelect kept part of it back.
            if (Grid.Items.Count == 0) return;
            
            Scene.Envir.Enqueue(new NPCItemSell
            {
                Sales = Grid.Items.Select(x => new ItemAmount { Id = x.Id, Amount = x.Amount }).ToList()
            });
            
            // Cleared as soon as the request is queued, without waiting for a reply.
            Grid.Items.Clear();
            
            Grid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        /// <summary>
        /// Returns the first drop filter whose item has the same info Id. Filters with no item
        /// never match because of the null-conditional, and no match gives null.
        /// </summary>
        private DropFilter GetDropFilter(UserItem item)
        {
            return Scene.DropFilterList.FirstOrDefault(x => x.Item?.Id == item.Info.Id);
        }

        /// <summary>
        /// True only when a matching filter exists and has AutoSell set.
        /// </summary>
        private bool IsExplicitlyMarkedForAutoSell(UserItem item)
        {
            return GetDropFilter(item)?.AutoSell ?? false;
        }

        /// <summary>
        /// Rules for town auto-sell: after the shared exclusions, an item is sold only if its drop
        /// filter has AutoSell on. Every other item is skipped, whatever the auto-settings toggles
        /// say.
        /// </summary>
        private bool ShouldSkipForTownAutoSell(UserItem item, bool excludeItemsInSellGrid)
        {
            // Neither rule set ever sells amulets, amulet holders, locked items or store items.
            if (item.Info.Type == ItemType.Amulet || item.Info.Effect == ItemEffect.AmuletHolder)
                return true;

            if (item.IsLocked)
                return true;

            if (item.IsGameStore)
                return true;

            // With the flag set, items already copied into the sell grid (matched by Id) are not
            // picked again.
            if (excludeItemsInSellGrid && Grid.Items.Any(x => x.Id == item.Id))
                return true;

            DropFilter filter = GetDropFilter(item);
            if (filter is { AutoSell: false })
                return true;

            if (!IsExplicitlyMarkedForAutoSell(item))
                return true;

            return false;
        }

        /// <summary>
        /// Broader rules used by AutoSelect. The checks run in order, and the first one that
        /// returns decides.
        /// </summary>
        private bool ShouldSkipForAutoSell(UserItem item, bool excludeItemsInSellGrid)
        {
            if (item.Info.Type == ItemType.Amulet || item.Info.Effect == ItemEffect.AmuletHolder)
                return true;
            
            if (item.IsLocked)
                return true;

            if (item.IsGameStore)
                return true;

            if (excludeItemsInSellGrid && Grid.Items.Any(x => x.Id == item.Id))
                return true;

            DropFilter filter = GetDropFilter(item);
            if (filter is { AutoSell: false })
                return true;

            // An AutoSell filter sells the item outright, skipping the stats, unique, luck and
            // collection checks below.
            if (IsExplicitlyMarkedForAutoSell(item))
                return false;

            // Unless the added-stats toggle is on, any item that carries stats is kept.
            if (!Scene.AutoSettingsWindow.AutoSellAdded && !item.Stats.IsEmpty)
                return true;

            // Unique values 1 to 4 are each sold only when their own collection toggle is on; any
            // other value falls through.
            switch (item.Stats[StatType.Unique])
            {
                case 1 when !Scene.AutoSettingsWindow.AutoSellCollection1:
                case 2 when !Scene.AutoSettingsWindow.AutoSellCollection2:
                case 3 when !Scene.AutoSettingsWindow.AutoSellCollection3:
                case 4 when !Scene.AutoSettingsWindow.AutoSellCollection4:
                    return true;
            }

            // Luck 0 passes and luck 1 needs the luck-necklace toggle. Any other value, negative
            // included, keeps the item.
            switch (item.Stats[StatType.Luck])
            {
                case 0:
                    break;
                case 1:
                    if (!Scene.AutoSettingsWindow.AutoSellLuck1Necklace)
                        return true;
                    break;
                default:
                    return true;
            }

            // Items the collection window can still accept are kept.
            if (Scene.CollectionWindow.CanCollectItem(item))
                return true;

            return false;
        }

        /// <summary>
        /// Builds the keep table from the AutoTown buy entries, summing amounts for entries of the
        /// same item, then uses it up stack by stack as it walks the inventory. Example: entries of
        /// 5 and 3 keep 8. A stack of 5 is kept whole, leaving 3 to keep. A stack of 10 then sells
        /// 7 and removes the entry. A further stack of 4 sells all 4.
        /// </summary>
        public void AutoSelect()
        {
            Dictionary<ItemInfo, int> keep = new();

            foreach (ClientSale item in Scene.AutoTown.AutoBuyItems)
            {
                int amount = keep.GetValueOrDefault(item.Info.Item);

                keep[item.Info.Item] = amount + item.AutoBuyAmount;
            }

            foreach (UserItem item in Scene.InventoryWindow.Grid.Items)
            {
                if (ShouldSkipForAutoSell(item, true)) continue;

                int keepAmount = keep.GetValueOrDefault(item.Info);
                int sellAmount = item.Amount;

                // The test is strictly greater: when the amount to keep equals the stack,
                // sellAmount becomes 0, the entry is removed and the stack is skipped at the check
                // below.
                if (keepAmount > sellAmount)
                {
                    keep[item.Info] -= sellAmount;
                    continue;
                }

                sellAmount -= keepAmount;
                keep.Remove(item.Info);

                if (sellAmount <= 0) continue;

                // The copy keeps the source grid and Id but carries only the amount to sell. Its
                // slot is chosen from the entries already in the sell grid.
                UserItem sellItem = new UserItem(item)
                {
                    Grid = item.Grid,
                    Slot = Functions.GetFreeSlot(Grid.Items),
                    Amount = sellAmount
                };

                Grid.Items.Add(sellItem);
            }

            Grid.UpdateDisplay();
            Scene.UpdateDisplays();
            UpdateTotal();
        }

        /// <summary>
        /// Closing also hides the inventory and moves it back to 0,0.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            
            Scene.InventoryWindow.Hide();
            Scene.InventoryWindow.X = 0;
            Scene.InventoryWindow.Y = 0;
        }

        public override void Show()
        {
            base.Show();
            
            // Docks the inventory on the right edge, and hides the character and storage windows
            // by clearing IsVisible directly.
            Scene.InventoryWindow.Show();
            Scene.InventoryWindow.X = Scene.Width - Scene.InventoryWindow.Width;
            Scene.InventoryWindow.Y = 0;

            Scene.CharacterWindow.IsVisible = false;
            Scene.StorageWindow.IsVisible = false;
        }

        /// <summary>
        /// Adds half of each stack's price for its amount into a long; worthless items add nothing.
        /// Example: stacks priced 200 and 50 give 125.
        /// </summary>
        public void UpdateTotal()
        {
            long value = 0;

            foreach (UserItem item in Grid.Items)
            {
                if (item.IsWorthless) continue;
                
                value += (item.GetPrice(item.Amount) / 2);
            }

            TotalCostLabel.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {value:n0}";
        }

        /// <summary>
        /// Runs the same keep-table and town-rule pass as GetAutoSellItems but returns true at the
        /// first stack that would sell a positive amount. It therefore reports whether that list
        /// would be non-empty.
        /// </summary>
        public bool HasAutoSellItems()
        {
            Dictionary<ItemInfo, int> keep = new();
            
            foreach (ClientSale item in Scene.AutoTown.AutoBuyItems)
            {
                int amount = keep.GetValueOrDefault(item.Info.Item);

                keep[item.Info.Item] = amount + item.AutoBuyAmount;
            }

            foreach (UserItem item in Scene.InventoryWindow.Grid.Items)
            {
                if (ShouldSkipForTownAutoSell(item, true)) continue;

                int keepAmount = keep.GetValueOrDefault(item.Info);
                int sellAmount = item.Amount;

                if (keepAmount > sellAmount)
                {
                    keep[item.Info] -= sellAmount;
                    continue;
                }

                sellAmount -= keepAmount;
                keep.Remove(item.Info);

                if (sellAmount <= 0) continue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the Id and sell amount of each inventory stack that passes the town rules once
        /// the keep table is used up. Unlike AutoSelect, it leaves the grid and the display alone.
        /// </summary>
        public List<ItemAmount> GetAutoSellItems()
        {
            List<ItemAmount> items = new();

            Dictionary<ItemInfo, int> keep = new();
            
            foreach (ClientSale item in Scene.AutoTown.AutoBuyItems)
            {
                int amount = keep.GetValueOrDefault(item.Info.Item);

                keep[item.Info.Item] = amount + item.AutoBuyAmount;
            }

            foreach (UserItem item in Scene.InventoryWindow.Grid.Items)
            {
                if (ShouldSkipForTownAutoSell(item, true)) continue;

                int keepAmount = keep.GetValueOrDefault(item.Info);
                int sellAmount = item.Amount;

                if (keepAmount > sellAmount)
                {
                    keep[item.Info] -= sellAmount;
                    continue;
                }

                sellAmount -= keepAmount;
                keep.Remove(item.Info);

                if (sellAmount <= 0) continue;
                
                items.Add(new ItemAmount { Id = item.Id, Amount = sellAmount });
            }

            return items;
        }
    }
}
