/*
 * Draws one 40×40 slot of an item grid and turns mouse input on that slot into item actions. Most
 * actions either send a request through Scene.Envir.Enqueue or change a local grid directly, such
 * as the sell, repair, market and craft lists and the drop filter list. Moving an item takes two
 * clicks: the first click stores an ItemSelection in Scene.SelectedItem, and a click on another
 * cell consumes it and sends the move. Ctrl, Shift and Alt clicks pick a target grid from the
 * windows that are open and route through MoveItemTo, which works out the target slot.
 * UpdateDisplay rebuilds every overlay from Item, the drop filters and the locked-item list, and
 * OnPropertyChanged calls it whenever Item or BackImage is replaced.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Models;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    /// <summary>
    /// A cell is owned by its ItemGridControl and reads all scene state through that grid. The cell
    /// itself stores only the shown item, its slot index and the display overlays.
    /// </summary>
    public class ItemCellControl : DXControl
    {
        #region Properties

        /// <summary>
        /// Set once in the constructor. The cell reads GridType, LinkedGrid, ReadOnly, AutoSort and
        /// the item list from here.
        /// </summary>
        public ItemGridControl Grid { get; }

        /// <summary>
        /// Forwards to the grid each time it is read, so the constructor can use it as soon as Grid
        /// is assigned.
        /// </summary>
        public GameScene Scene => Grid.Scene;

        /// <summary>
        /// The item picture, centred in the cell. It shows Grid.GetImage(Item) when there is an
        /// item and BackImage when the cell is empty.
        /// </summary>
        public DXImageControl Image;

        /// <summary>
        /// Top-left marker that UpdateDisplay switches between index 70 (new item) and index 71
        /// (locked item).
        /// </summary>
        public DXImageControl NewLockedImage;

        /// <summary>
        /// Top-right marker, shown only when the grid checks requirements and the player does not
        /// meet them.
        /// </summary>
        public DXImageControl RestrictedImage;

        /// <summary>
        /// Small icon in the top-right corner, shown while the item's drop filter has AutoSell
        /// turned on.
        /// </summary>
        public DXImageControl GoldIcon;

        /// <summary>
        /// Backing field for Item. It is written through SetProperty so that replacing it raises a
        /// property change that OnPropertyChanged handles.
        /// </summary>
        private UserItem _item;

        public UserItem Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }

        /// <summary>
        /// Index of this cell within its grid. MoveSelectedItemToHere uses it as the target slot
        /// unless the grid auto-sorts.
        /// </summary>
        public int Slot { get; set; }

        /// <summary>
        /// Read by UpdateDisplay to draw a coral filter and a yellow border. It is a plain
        /// auto-property, so it does not raise a property change by itself.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Full-cell tint at 25% opacity whose colour is taken from the item's rarity.
        /// </summary>
        public DXImageControl RarityBackground { get; set; }

        /// <summary>
        /// Full-cell overlay for state tints: selection, locked, never-pick-up, or a pending guild
        /// storage request.
        /// </summary>
        public DXControl ColourFilter { get; set; }

        /// <summary>
        /// Stack size drawn in the bottom-left corner. UpdateDisplay shortens large amounts to K, M
        /// and B.
        /// </summary>
        public DXLabelControl AmountLabel { get; set; }

        /// <summary>
        /// Placeholder image index shown in an empty cell. The default of -1 is used until a grid
        /// sets its own value.
        /// </summary>
        private int _backImage = -1;

        public int BackImage
        {
            get => _backImage;
            set => SetProperty(ref _backImage, value);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The cell is attached to the grid as its parent control, and Grid is assigned before any
        /// child is built because Scene and the image libraries are reached through it.
        /// </summary>
        public ItemCellControl(ItemGridControl grid) : base(grid)
        {
            Grid = grid;

            Width = 40;
            Height = 40;

            BorderColour = System.Drawing.Color.Gray;

            // Sized as a fraction of the cell, so it always covers the whole 40×40 area.
            RarityBackground = new DXImageControl(this)
            {
                WidthPercent = 1, HeightPercent = 1,
                Index = 220, IsInteractable = false, Opacity = 0.25F
            };

            // The Items library is set here, and Index is only filled in later by UpdateDisplay.
            Image = new DXImageControl(this)
            {
                XPercent = 0.5F, XPivot = 0.5F, YPercent = 0.5F, YPivot = 0.5F,
                Library = Scene.Envir.GetLibrary(DXImageFile.Items), UseOffSet = false, IsInteractable = false,
            };

            NewLockedImage = new DXImageControl(this)
            {
                X = 1, Y = 1,
                Index = 70, IsInteractable = false, IsVisible = false
            };

            RestrictedImage = new DXImageControl(this)
            {
                XPercent = 1, XPivot = 1, X = -1, Y = 1,
                Index = 72, IsInteractable = false, IsVisible = false,
            };

            // Shares the Items library and uses the gold item's own default picture, scaled down
            // to 15×15.
            GoldIcon = new DXImageControl(this)
            {
                XPercent = 1, XPivot = 1, IsInteractable = false, IsVisible = false, Width = 15, Height = 15,
                Library = Scene.Envir.GetLibrary(DXImageFile.Items), Index = Scene.Envir.GoldItemInfo.DefaultImage
            };

            // Starts with an empty colour, so it has no effect until UpdateDisplay gives it a
            // tint.
            ColourFilter = new DXControl(this)
            {
                WidthPercent = 1, HeightPercent = 1, IsInteractable = false, BackColour = System.Drawing.Color.Empty
            };

            // Anchored to the bottom edge by YPercent and YPivot of 1, with a 2-pixel inset.
            AmountLabel = new DXLabelControl(this)
            {
                X = 2, Y = 2, YPivot = 1, YPercent = 1, IsInteractable = false,
                FontColour = System.Drawing.Color.Yellow, OutlineColour = System.Drawing.Color.Black
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// While hovering, the cell publishes its item as Scene.MouseItem. OnMouseLeave clears that
        /// value again.
        /// </summary>
        public override void OnMouseEnter()
        {
            base.OnMouseEnter();

            // A disabled cell still runs the base handler, but it never becomes the hovered item
            // and its display is not refreshed.
            if (!FinalEnabled)
                return;

            if (Item != null)
                Scene.MouseItem = new ItemSelection
                {
                    Item = Item,
                    Grid = Grid,
                    Slot = Slot
                };

            // Runs before IsNew is cleared, so the "new" marker set in this call stays visible
            // until the next display update.
            UpdateDisplay();

            if (Item != null)
                Item.IsNew = false;
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();

            // Cleared even when OnMouseEnter returned early, so leaving a disabled cell also drops
            // any hovered item.
            Scene.MouseItem = null;

            UpdateDisplay();
        }

        /// <summary>
        /// Returning true makes the cell accept wheel input, which OnMouseWheel then passes up to
        /// the grid.
        /// </summary>
        public override bool HasMouseWheel()
        {
            return true;
        }

        public override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Forwarded so that scrolling over any cell scrolls the grid that holds it.
            Grid.ScrollBar.DoMouseWheel(e);
        }

        /// <summary>
        ///  具体释义：
        ///  将交易行道具
        /// </summary>
        public void MoveItemToMarket(UserItem item)
        {
            // Bound items and items whose info forbids the market are rejected with a combat-type
            // chat message, and nothing is placed in the order window.
            if (item.IsBound)
            {
                Scene.ReceiveMessage(new ChatMessage
                {
                    Message = Scene.Envir.Language[LanguageKey.ItemBoundAndCannotBeMoved],
                    Type = MessageType.Combat
                });
                return;
            }

            if (!item.Info.CanMarket)
            {
                Scene.ReceiveMessage(new ChatMessage
                {
                    Message = Scene.Envir.Language[LanguageKey.ItemRestrictedFromBeingMoved],
                    Type = MessageType.Combat
                });
                return;
            }

            // The copy sits in slot 0 and the list is cleared first, so the sell order window
            // holds at most one item, and a new choice replaces the old one.
            UserItem cpy = new UserItem(item) { Slot = 0 };

            Scene.MarketSellOrderWindow.SelectedItemGrid.Items.Clear();
            Scene.MarketSellOrderWindow.SelectedItemGrid.Items.Add(cpy);
            Scene.MarketSellOrderWindow.SelectedItemGrid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        /// <summary>
        /// Adds a copy of the item to the NPC sell list at the first free slot. No request is sent
        /// here; the list only changes on the client.
        /// </summary>
        public void MoveItemToSell(UserItem item)
        {
            UserItem cpy = new UserItem(item) { Slot = Functions.GetFreeSlot(Scene.NPCSellWindow.Grid.Items) };

            Scene.NPCSellWindow.Grid.Items.Add(cpy);
            Scene.NPCSellWindow.Grid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        /// <summary>
        /// Skips items at full durability or above, items that are not equipment, and items that
        /// cannot be repaired. For example, an item at 40 of 50 durability that is repairable
        /// equipment gets added.
        /// </summary>
        public void MoveItemToRepair(UserItem item)
        {
            if (item.Durability >= item.Info.Durability || !item.Info.IsEquipment || !item.Info.CanRepair)
                return;

            // Grid is copied from the source item along with the data, so the repair list still
            // records which grid each copy came from.
            UserItem cpy = new UserItem(item) { Grid = item.Grid, Slot = Functions.GetFreeSlot(Scene.NPCRepairWindow.Grid.Items) };

            Scene.NPCRepairWindow.Grid.Items.Add(cpy);
            Scene.NPCRepairWindow.Grid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        /// <summary>
        /// Checks every slot of the recipe's materials grid and adds a copy of the item to each
        /// slot that it satisfies and that is not already filled.
        /// </summary>
        public void MoveItemToCraft(UserItem item)
        {
            for (int i = 0; i < Scene.CraftWindow.MaterialsGrid.Items.Count; i++)
            {
                // This test does not depend on i, so a non-material or locked item matches no slot
                // at all.
                if (!item.IsMaterial || item.IsLocked)
                    continue;

                UserItem toCheck = Scene.CraftWindow.MaterialsGrid.Items[i];

                // A different item only fits where the required slot is a gem slot of the matching
                // kind: PvP gems accept rings, bracelets and necklaces, and master gems accept
                // weapons. Every other mismatch skips the slot.
                if (toCheck.Info != item.Info)
                {
                    switch (toCheck.Info.Effect)
                    {
                        case ItemEffect.PvPGem when item.Info.Type is ItemType.Ring or ItemType.Bracelet or ItemType.Necklace:
                        case ItemEffect.MasterGem when item.Info.Type == ItemType.Weapon:
                            break;
                        default:
                            continue;
                    }
                }

                // The item must have at least the required amount and durability. For example, a
                // stack of 10 fits a slot that needs 5, but a stack of 3 does not.
                if (item.Amount < toCheck.Amount || item.Durability < toCheck.Durability)
                    continue;

                Stats stats = new Stats(toCheck.Stats);

                // When the required material has stats, the item must have the same number of
                // stats with equal values. When it has none, the item's stats are not checked.
                if (toCheck.Stats.Count > 0)
                {
                    if (stats.Count != item.Stats.Count || stats.Values.Any(x => x.Value != item.Stats[x.Key]))
                        continue;
                }

                // A slot already filled in SelectedMaterialsGrid is left alone, so calling this
                // again does not add the same slot twice.
                if (Scene.CraftWindow.SelectedMaterialsGrid.Items.Any(x => x.Slot == i))
                    continue;

                // The copy takes the slot index and only the amount the recipe needs. For example,
                // 10 ore offered to two slots that each need 5 fills both slots with 5.
                Scene.CraftWindow.SelectedMaterialsGrid.Items.Add(new UserItem(item) { Slot = i, Amount = toCheck.Amount });
                Scene.CraftWindow.SelectedMaterialsGrid.UpdateDisplay();
                Scene.UpdateDisplays();
            }
        }

        /// <summary>
        /// Sends every stack in this grid that shares the clicked item's Info to gridTo, passing
        /// one shared list of the slots already used.
        /// </summary>
        private void MoveAllItemsTo(GridType gridTo)
        {
            UserItem source = Item;

            if (source == null)
                return;

            // The target grid changes only when the server answers, so each slot sent to in this
            // pass is held here and counts as full for the moves after it.
            List<UserItem> sent = new List<UserItem>();

            // ToList iterates a separate list, so changes to Grid.Items made by MoveItemTo (for
            // example sell or repair copies added to other grids) cannot break the loop.
            foreach (UserItem item in Grid.Items.ToList())
            {
                if (item.Info != source.Info)
                    continue;

                // Items with extra stats are moved only if they are the clicked item itself, so
                // they are never swept up as duplicates.
                if (item.Stats.Count > 0 && source != item)
                    continue;

                // Locked items are skipped here, in addition to the locked check inside
                // MoveItemTo.
                if (!Scene.LockedItems.Contains(item.Id))
                    MoveItemTo(gridTo, item, sent);
            }
        }

        /// <summary>
        /// Market, sell and repair moves only change local lists. Every other target becomes an
        /// ItemMove request for the whole stack.
        /// </summary>
        private void MoveItemTo(GridType gridTo, UserItem item, List<UserItem> sent = null)
        {
            if (item == null)
                return;

            switch (gridTo)
            {
                case GridType.Market:
                    MoveItemToMarket(item);
                    return;
                case GridType.NPCSell:
                    MoveItemToSell(item);
                    return;
                case GridType.NPCRepair:
                    MoveItemToRepair(item);
                    return;
                default:
                    // In a grid that is not linked, an item listed in Scene.LockedItems is not
                    // sent.
                    if (!Grid.LinkedGrid && Scene.LockedItems.Any(x => x == item.Id))
                        return;

                    // Without a shared list an empty one is used, so WithSent then returns the
                    // grid's items unchanged.
                    int slotTo = ResolveSlotTo(gridTo, item, sent ?? []);
                    Scene.Envir.Enqueue(new ItemMove { GridFrom = item.Grid, GridTo = gridTo, ItemId = item.Id, Amount = item.Amount, SlotTo = slotTo });
                    // Only the slot is recorded, as a placeholder item, so the next item in a
                    // MoveAllItemsTo pass sees that slot as taken even though the server has not
                    // answered yet.
                    sent?.Add(new UserItem { Slot = slotTo });
                    break;
            }
        }

        /// <summary>
        /// Picks the slot number sent in ItemMove. Inventory-style grids use GetMergeOrFreeSlot,
        /// equipment uses the slot recommended for the item type, and any other grid gets 0.
        /// </summary>
        private int ResolveSlotTo(GridType gridTo, UserItem item, List<UserItem> sent)
        {
            // A slot sent to earlier in the same pass stands in for what the grid still shows there.
            IEnumerable<UserItem> WithSent(IEnumerable<UserItem> items) => items.Where(x => sent.All(s => s.Slot != x.Slot)).Concat(sent);

            switch (gridTo)
            {
                case GridType.HeroInventory:
                    // Hero inventory does not use WithSent, so slots sent earlier in the same pass
                    // are not taken into account for this grid.
                    return Functions.GetMergeOrFreeSlot(Scene.HeroInventoryWindow.InventoryGrid.Items, item.Info);
                case GridType.HeroEquipment:
                    // Mounts go into their fixed equipment slot, which GetRecommendedEquipmentSlot
                    // leaves out. Other hero equipment goes to its recommended equipment slot.
                    if (item.Info.Type == ItemType.Mount)
                        return (int)EquipmentSlot.Mount;
                    return (int)Scene.GetRecommendedEquipmentSlot(item.Info.Type);
                case GridType.Equipment:
                    // Player equipment has no mount special case here and always takes the slot
                    // recommended for the item type.
                    return (int)Scene.GetRecommendedEquipmentSlot(item.Info.Type);
                case GridType.Storage:
                    // Storage and Inventory are the only targets that use WithSent, and they are
                    // the grids that multi-item moves from MoveAllItemsTo can fill.
                    return Functions.GetMergeOrFreeSlot(WithSent(Scene.StorageWindow.Grid.Items), item.Info);
                case GridType.AutoBuff:
                    return Functions.GetMergeOrFreeSlot(Scene.AutoSettingsWindow.AutoBuffsGrid.Items, item.Info);
                case GridType.AutoPot:
                    return Functions.GetMergeOrFreeSlot(Scene.AutoSettingsWindow.AutoPotionsGrid.Items, item.Info);
                case GridType.Belt:
                    return Functions.GetMergeOrFreeSlot(Scene.BeltWindow.Grid.Items, item.Info);
                case GridType.Inventory:
                    return Functions.GetMergeOrFreeSlot(WithSent(Scene.InventoryWindow.Grid.Items), item.Info);
                default:
                    // Targets such as trade or guild storage receive slot 0.
                    return 0;
            }
        }

        /// <summary>
        /// Handles clicks in a fixed order: disabled and lock checks, then left-button modifier
        /// combinations, then right-button actions by grid type, then middle-button lock toggling.
        /// </summary>
        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Stops the handler for a disabled cell, or for a locked item in a grid that is not
            // linked. An empty cell passes the lock test because Item?.Id is then null.
            if (!FinalEnabled || !Grid.LinkedGrid && Scene.LockedItems.Any(x => x == Item?.Id))
                return;

            switch (e.Button)
            {
                case MouseButtons.Left:
                    // Ctrl+Alt on an inventory item turns AutoSell on or off in its drop filter,
                    // creating the filter first if there is none.
                    if (Manager is { Alt: true, Ctrl: true } && Grid.GridType == GridType.Inventory)
                    {
                        if (Item == null)
                            break;

                        DropFilter filter = Scene.DropFilterList.FirstOrDefault(x => x.Item == Item.Info);

                        if (filter == null)
                        {
                            filter = new DropFilter { Item = Item.Info };

                            Scene.DropFilterList.Add(filter);
                        }

                        filter.AutoSell = !filter.AutoSell;

                        // The current pick-up rule is sent unchanged alongside the new AutoSell
                        // value, so the server always receives the whole filter.
                        Scene.Envir.Enqueue(new ItemFilter
                        {
                            Item = Item.Info,
                            Rule = filter.Rule,
                            AutoSell = filter.AutoSell
                        });

                        Grid.UpdateDisplay();
                    }
                    else
                    {
                        // Ctrl-click quick moves apply only to items in these five grid types.
                        // Every other click continues to the checks below.
                        if (Manager.Ctrl && Item != null && Grid.GridType is GridType.Inventory or GridType.Equipment or GridType.Storage or GridType.Belt or GridType.DropItem)
                        {
                            switch (Grid.GridType)
                            {
                                case GridType.Inventory:
                                    // The target is the first open window in this order: trade,
                                    // market, auto settings, storage, NPC sell, repair, hero
                                    // inventory, collection, guild storage.
                                    if (Scene.TradeWindow.IsVisible)
                                        MoveItemTo(GridType.TradeYour, Item);
                                    else if (Scene.MarketSellOrderWindow.IsVisible)
                                        MoveItemTo(GridType.Market, Item);
                                    else if (Scene.AutoSettingsWindow.IsVisible)
                                    {
                                        // The two page checks are separate ifs rather than
                                        // if/else, so if both pages report visible the item is
                                        // sent to both grids.
                                        if (Scene.AutoSettingsWindow.BuffsPage.IsVisible)
                                            MoveItemTo(GridType.AutoBuff, Item);
                                        if (Scene.AutoSettingsWindow.PotionPage.IsVisible)
                                            MoveItemTo(GridType.AutoPot, Item);
                                    }
                                    else if (Scene.StorageWindow.IsVisible)
                                    {
                                        // Ctrl+Shift moves every matching stack through
                                        // MoveAllItemsTo, while plain Ctrl moves only this stack.
                                        if (Manager.Shift)
                                            MoveAllItemsTo(GridType.Storage);
                                        else
                                            MoveItemTo(GridType.Storage, Item);
                                    }
                                    else if (Scene.NPCSellWindow.IsVisible)
                                    {
                                        if (Manager.Shift)
                                            MoveAllItemsTo(GridType.NPCSell);
                                        else
                                            MoveItemTo(GridType.NPCSell, Item);
                                    }
                                    else if (Scene.NPCRepairWindow.IsVisible)
                                    {
                                        if (Manager.Shift)
                                            MoveAllItemsTo(GridType.NPCRepair);
                                        else
                                            MoveItemTo(GridType.NPCRepair, Item);
                                    }
                                    else if (Scene.HeroInventoryWindow.IsVisible)
                                    {
                                        if (Item.Info.IsEquipment)
                                            MoveItemTo(GridType.HeroEquipment, Item);
                                        else
                                            MoveItemTo(GridType.HeroInventory, Item);
                                    }
                                    else if (Scene.CollectionWindow.IsVisible)
                                    {
                                        // Opening the collection window with an item does not move
                                        // it. It only searches the collection for that item's
                                        // name.
                                        Scene.CollectionWindow.SearchTextBox.Text = Scene.Envir.Language.GetName(Item.Info);
                                        Scene.CollectionWindow.UpdateCollections(Item);
                                        Scene.CollectionWindow.UpdateAllCollections();
                                    }
                                    else if (Scene.GuildWindow is { IsVisible: true } and { StoragePage: { IsVisible: true } })
                                    {
                                        MoveItemTo(GridType.GuildStorage, Item);
                                    }
                                    break;
                                // From equipment, when none of the listed windows is open, the
                                // item goes back to the inventory.
                                case GridType.Equipment:
                                    if (Scene.StorageWindow.IsVisible)
                                        MoveItemTo(GridType.Storage, Item);
                                    else if (Scene.NPCRepairWindow.IsVisible)
                                        MoveItemTo(GridType.NPCRepair, Item);
                                    else if (Scene.CollectionWindow.IsVisible)
                                    {
                                        Scene.CollectionWindow.SearchTextBox.Text = Scene.Envir.Language.GetName(Item.Info);
                                        Scene.CollectionWindow.UpdateCollections(Item);
                                        Scene.CollectionWindow.UpdateAllCollections();
                                    }
                                    else
                                        MoveItemTo(GridType.Inventory, Item);
                                    break;
                                case GridType.Storage:
                                    {
                                        // When auto settings are open, a stored item always goes
                                        // to the buff grid, whichever page is showing.
                                        if (Scene.AutoSettingsWindow.IsVisible)
                                        {
                                            MoveItemTo(GridType.AutoBuff, Item);
                                        }
                                        else if (Scene.CollectionWindow.IsVisible)
                                        {
                                            Scene.CollectionWindow.SearchTextBox.Text = Scene.Envir.Language.GetName(Item.Info);
                                            Scene.CollectionWindow.UpdateCollections(Item);
                                            Scene.CollectionWindow.UpdateAllCollections();
                                        }
                                        else if (Scene.GuildWindow is { IsVisible: true } and { StoragePage: { IsVisible: true } })
                                        {
                                            MoveItemTo(GridType.GuildStorage, Item);
                                        }
                                        else if (Manager.Shift)
                                        {
                                            MoveAllItemsTo(GridType.Inventory);
                                            break;
                                        }
                                        else
                                        {
                                            MoveItemTo(GridType.Inventory, Item);
                                        }
                                        break;
                                    }
                                case GridType.Belt:
                                    if (Scene.CollectionWindow.IsVisible)
                                    {
                                        Scene.CollectionWindow.SearchTextBox.Text = Scene.Envir.Language.GetName(Item.Info);
                                        Scene.CollectionWindow.UpdateCollections(Item);
                                        Scene.CollectionWindow.UpdateAllCollections();
                                    }
                                    break;
                                // Ctrl on a drop-list equipment entry sets the rule to Always pick
                                // up. A request is sent only when the rule actually changes.
                                case GridType.DropItem:
                                    if (Item.Info.IsEquipment)
                                    {
                                        DropFilter filter = Scene.DropFilterList.FirstOrDefault(x => x.Item == Item.Info);

                                        if (filter == null)
                                        {
                                            filter = new DropFilter { Item = Item.Info };

                                            Scene.DropFilterList.Add(filter);
                                        }

                                        if (filter.Rule != PickUpRule.Always)
                                        {
                                            filter.Rule = PickUpRule.Always;

                                            Scene.Envir.Enqueue(new ItemFilter
                                            {
                                                Item = Item.Info,
                                                Rule = PickUpRule.Always,
                                                AutoSell = filter.AutoSell
                                            });

                                            UpdateDisplay();
                                        }
                                    }
                                    break;
                            }
                        }
                        else if (Manager.Shift && Grid.GridType == GridType.DropItem)
                        {
                            if (Item == null)
                                break;

                            DropFilter filter = Scene.DropFilterList.FirstOrDefault(x => x.Item == Item.Info);

                            if (filter == null)
                            {
                                filter = new DropFilter { Item = Item.Info };

                                Scene.DropFilterList.Add(filter);
                            }

                            filter.AutoSell = !filter.AutoSell;

                            Scene.Envir.Enqueue(new ItemFilter
                            {
                                Item = Item.Info,
                                Rule = filter.Rule,
                                AutoSell = filter.AutoSell
                            });

                            UpdateDisplay();
                        }
                        else if (Grid.GridType == GridType.DropItem)
                        {
                            if (Item == null)
                                break;

                            DropFilter filter = Scene.DropFilterList.FirstOrDefault(x => x.Item == Item.Info);

                            if (filter == null)
                                break;

                            filter.Rule = PickUpRule.None;

                            if (filter.AutoSell == false)
                                Scene.DropFilterList.Remove(filter);

                            Scene.Envir.Enqueue(new ItemFilter
                            {
                                Item = Item.Info,
                                Rule = PickUpRule.None,
                                AutoSell = filter.AutoSell
                            });

                            UpdateDisplay();
                        }
                        else
                        {
                            // Any other left click starts or finishes a two-click move.
                            MoveSelectedItemToHere();
                        }
                    }
                    break;
                case MouseButtons.Right:
                    if (Item == null)
                        break;

                    switch (Grid.GridType)
                    {
                        // Right-click uses consumable-type items in these grids and sends
                        // equipment back to the inventory.
                        case GridType.Inventory:
                        case GridType.Belt:
                        case GridType.AutoPot:
                            UseItem();
                            break;
                        case GridType.Equipment:
                            MoveItemTo(GridType.Inventory, Item);
                            break;
                        // Only consumables in the hero inventory are used. Other hero inventory
                        // items fall through to the next case and are moved to the player
                        // inventory.
                        case GridType.HeroInventory when Item.Info.Type == ItemType.Consumable:
                            UseItem();
                            break;
                        case GridType.HeroInventory:
                            MoveItemTo(GridType.Inventory, Item);
                            break;
                        case GridType.HeroEquipment:
                            MoveItemTo(GridType.Inventory, Item);
                            break;
                        case GridType.GuildStorage:
                            if (Scene.GuildWindow.Guild == null)
                                break;

                            // A stack larger than 1 opens an amount prompt from 1 up to the full
                            // stack. Ctrl withdraws the whole stack right away.
                            if (Item is { Amount: > 1 } && !Manager.Ctrl)
                            {
                                // The item is saved to a local, so the request sent on confirm
                                // refers to the item that was clicked even if the cell shows
                                // something else by then.
                                UserItem withdrawItem = Item;
                                var box = new ItemAmountWindow(Scene, new UserItem(Item), LanguageKey.Withdraw, 1, Item.Amount);
                                box.ConfirmButton.MouseClick += (_, _) =>
                                {
                                    Scene.Envir.Enqueue(new GuildStorageRequest
                                    {
                                        ItemId = withdrawItem.Id,
                                        Amount = box.Amount
                                    });
                                    box.Dispose();
                                };
                            }
                            else
                            {
                                Scene.Envir.Enqueue(new GuildStorageRequest
                                {
                                    ItemId = Item.Id,
                                    Amount = Item.Amount
                                });
                            }
                            break;
                        // Right-click on a drop-list entry sets Never pick up, creating the filter
                        // if needed. Nothing is sent when the rule is already Never.
                        case GridType.DropItem:
                            DropFilter filter = Scene.DropFilterList.FirstOrDefault(x => x.Item == Item.Info);

                            if (filter == null)
                            {
                                filter = new DropFilter { Item = Item.Info };

                                Scene.DropFilterList.Add(filter);
                            }

                            if (filter.Rule == PickUpRule.Never)
                                break;

                            filter.Rule = PickUpRule.Never;

                            Scene.Envir.Enqueue(new ItemFilter
                            {
                                Item = Item.Info,
                                Rule = PickUpRule.Never,
                                AutoSell = filter.AutoSell
                            });

                            UpdateDisplay();
                            break;
                    }
                    break;
                case MouseButtons.Middle:
                    if (Item != null)
                    {
                        switch (Grid.GridType)
                        {
                            case GridType.Inventory:
                            case GridType.Equipment:
                            case GridType.Storage:
                                // Asks the server to flip the lock state. IsLocked itself is not
                                // changed here, so the marker only updates when new item data
                                // arrives.
                                Scene.Envir.Enqueue(new ItemLock { Grid = Grid.GridType, Id = Item.Id, Lock = !Item.IsLocked });
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Equipment held anywhere other than the two inventories ignores double-clicks completely,
        /// including the base handler.
        /// </summary>
        public override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (Item?.Info is { IsEquipment: true } && Item.Grid is not (GridType.Inventory or GridType.HeroInventory))
            {
                return;
            }

            base.OnMouseDoubleClick(e);

            // The hero branches move items between inventories and never use them. The third
            // branch uses the item, unless Shift and Alt are both held.
            if (Grid.GridType == GridType.HeroInventory && Item != null && Item.Info.IsEquipment)
                MoveItemTo(GridType.HeroEquipment, Item);
            else if (Grid.GridType == GridType.Inventory && Scene.HeroInventoryWindow.IsVisible && Item != null)
            {
                if (Item.Info.IsEquipment)
                    MoveItemTo(GridType.HeroEquipment, Item);
                else
                    MoveItemTo(GridType.HeroInventory, Item);
            }
            else if (FinalEnabled)
            {
                // The same lock rule as single clicks applies: locked items are not used unless
                // the grid is linked.
                if (Grid.LinkedGrid || !Scene.LockedItems.Any(x => x == Item?.Id))
                {
                    if (Item != null)
                    {
                        if (Manager is not { Shift: true, Alt: true })
                        {
                            UseItem();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overridable so that other cell types can change what "use" means. The default passes the
        /// shown item to the scene.
        /// </summary>
        public virtual void UseItem()
        {
            Scene.UseItem(Item);
        }

        /// <summary>
        /// The first click stores the selection, and the second click, made on the target cell,
        /// sends or applies the move.
        /// </summary>
        protected virtual void MoveSelectedItemToHere()
        {
            if (!Grid.LinkedGrid && Scene.LockedItems.Any(x => x == Item?.Id))
                return;

            //Started Clicking Item
            if (Scene.SelectedItem == null)
            {
                if (Grid.ReadOnly || Item == null)
                    return;

                // A linked grid holds entries that point at items in another grid, so clicking one
                // just removes the entry locally without sending anything.
                if (Grid.LinkedGrid)
                {
                    Grid.Items.Remove(Item);
                    Grid.UpdateDisplay();
                    Scene.UpdateDisplays();
                    return;
                }

                if (Manager.Shift)
                {
                    // Shift-click splits a stack. The prompt goes up to Amount - 1, so at least
                    // one item always stays in the original slot, and a single item cannot be
                    // split.
                    if (Item.Amount > 1)
                    {
                        var amountBox = new ItemAmountWindow(
                            Scene,
                            new UserItem(Item),
                            LanguageKey.Split, 1, Item.Amount - 1);
                        amountBox.ConfirmButton.MouseClick += (a, b) =>
                        {
                            // Item and Slot are read from the cell when Confirm is clicked, not
                            // when the prompt was opened.
                            Scene.Envir.Enqueue(new ItemSplit
                            {
                                Grid = Grid.GridType,
                                Slot = Slot,
                                ItemId = Item.Id,
                                Amount = amountBox.Amount
                            });

                            amountBox.Dispose();
                        };
                    }
                    return;
                }

                // Selecting plays the item's type and effect sound and then holds the item until a
                // second click or until the selection is cleared elsewhere.
                Scene.PlaySound(Item.Info.Type, Item.Info.Effect);
                Scene.SelectedItem = new ItemSelection
                {
                    Grid = Grid,
                    Item = Item,
                    Slot = Slot
                };
            }
            //Finished Clicking Item
            else
            {
                // Dropping an item onto itself, or onto a read-only grid other than guild storage
                // or the own trade grid, does nothing and leaves the selection in place.
                if (Scene.SelectedItem.Item == Item || (Grid.ReadOnly && Grid.GridType != GridType.GuildStorage && Grid.GridType != GridType.TradeYour))
                    return;

                ItemSelection selected = Scene.SelectedItem;
                int slot = Slot;
                // In an auto-sorted grid the target is the slot recorded on the item under the
                // cursor rather than this cell's position.
                if (Item != null && Grid.AutoSort)
                {
                    slot = Item.Slot;
                }


                // The selection is cleared before any prompt opens, so cancelling a prompt also
                // drops the selection.
                Scene.SelectedItem = null;

                // A stack moved to another grid opens an amount prompt first. Equipment, quick
                // cells, market, repair and craft targets skip it and take the default handling
                // below.
                if (selected.Item.Amount > 1 && selected.Grid != Grid && Grid.GridType != GridType.Equipment && Grid.GridType != GridType.HeroEquipment && this is not QuickCellControl && Grid.GridType != GridType.Market && Grid.GridType != GridType.NPCRepair && Grid.GridType != GridType.CraftMaterial)
                {
                    LanguageKey titleKey;
                    switch (Grid.GridType)
                    {
                        case GridType.NPCSell:
                            titleKey = LanguageKey.Sell;
                            break;
                        case GridType.Storage:
                            titleKey = LanguageKey.Store;
                            break;
                        case GridType.TradeYour:
                            titleKey = LanguageKey.Trade;
                            break;
                        // Moving from storage to the inventory is titled Retrieve, and other
                        // unnamed targets are titled Choose.
                        case GridType.Inventory when selected.Grid.GridType == GridType.Storage:
                            titleKey = LanguageKey.Retrieve;
                            break;
                        default:
                            titleKey = LanguageKey.Choose;
                            break;
                    }

                    var amountBox = new ItemAmountWindow(
                        Scene,
                        new UserItem(selected.Item),
                        titleKey, 1, selected.Item.Amount);
                    amountBox.ConfirmButton.MouseClick += (a, b) =>
                    {
                        // Selling stays local: a copy with the chosen amount is added to the sell
                        // list. Every other target sends ItemMove with the chosen amount and the
                        // resolved slot.
                        if (Grid.GridType == GridType.NPCSell)
                            MoveItemToSell(new UserItem(selected.Item) { Amount = amountBox.Amount });
                        else
                            Scene.Envir.Enqueue(new ItemMove
                            {
                                GridFrom = selected.Grid.GridType,
                                GridTo = Grid.GridType,
                                SlotTo = slot,
                                ItemId = selected.Item.Id,
                                Amount = amountBox.Amount
                            });
                        amountBox.Dispose();
                    };

                    Scene.SelectedItem = null;
                    return;
                }

                //Check Equipment Slots
                switch (Grid.GridType)
                {
                    // These four target grids are client-side lists, so the selected item is
                    // copied into them instead of being moved on the server.
                    case GridType.NPCSell:
                        MoveItemToSell(selected.Item);
                        return;
                    case GridType.NPCRepair:
                        MoveItemToRepair(selected.Item);
                        return;
                    case GridType.Market:
                        MoveItemToMarket(selected.Item);
                        return;
                    case GridType.CraftMaterial:
                        MoveItemToCraft(selected.Item);
                        return;
                    default:
                        // Alt-dropping a gem or poison onto an inventory item combines the two.
                        // Any other item type dropped with Alt does nothing.
                        if (Manager.Alt && Item != null && Grid.GridType == GridType.Inventory)
                        {

                            if (selected.Item.Info.Type is not (ItemType.Gem or ItemType.Poison))
                                return;

                            if (Manager.Shift)
                            {
                                // Shift combines without asking and restores the selection, so the
                                // same gem can be applied to several items one after another.
                                Scene.SelectedItem = selected;
                                Scene.Envir.Enqueue(new ItemCombine
                                {
                                    GemId = selected.Item.Id,
                                    ItemId = Item.Id
                                });
                            }
                            else
                            {
                                // Without Shift, the combine is sent only after the player
                                // confirms, and the message names both items.
                                var m = new DXMessageBoxControl(Scene, LanguageKey.CombineGem, LanguageKey.CombineGemMessage, DXLibrary.Enums.DXMessageButton.YesNo)
                                {
                                    Message =
                                    {
                                        TranslationParameters = new object[] { Scene.Envir.Language.GetName(selected.Item.Info), Scene.Envir.Language.GetName(Item.Info) }
                                    }
                                };

                                m.YesButton.MouseClick += (_, _) =>
                                {
                                    Scene.Envir.Enqueue(new ItemCombine
                                    {
                                        GemId = selected.Item.Id,
                                        ItemId = Item.Id
                                    });
                                };
                            }
                            return;
                        }
                        else
                        {
                            // Every other drop moves the whole selected stack to the resolved
                            // slot. The server's answer is what updates both grids.
                            Scene.Envir.Enqueue(new ItemMove
                            {
                                GridFrom = selected.Grid.GridType,
                                GridTo = Grid.GridType,
                                SlotTo = slot,
                                ItemId = selected.Item.Id,
                                Amount = selected.Item.Amount
                            });
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Resets every overlay from the current state, and later steps overwrite earlier ones. The
        /// drop-list grid returns early; for other grids, hover, selection, lock and guild-request
        /// colours are applied afterwards in that order, so the last matching one sets the border.
        /// </summary>
        public virtual void UpdateDisplay()
        {
            if (Item == null)
            {
                // An empty cell shows the placeholder picture tinted dark grey and hides all
                // markers.
                Image.Index = BackImage;
                Image.ForeColour = System.Drawing.Color.FromArgb(75, 75, 75);
                AmountLabel.Text = string.Empty;
                NewLockedImage.IsVisible = false;
                RestrictedImage.IsVisible = false;
                RarityBackground.IsVisible = false;
                BackColour = System.Drawing.Color.Empty;
                ColourFilter.BackColour = System.Drawing.Color.Empty;
                GoldIcon.IsVisible = false;
            }
            else
            {
                Image.Index = Grid.GetImage(Item);
                Image.ForeColour = System.Drawing.Color.White;

                DropFilter filter = Scene.DropFilterList.FirstOrDefault(x => x.Item == Item.Info);

                // The gold icon shows only when a filter exists with AutoSell turned on.
                GoldIcon.IsVisible = filter?.AutoSell ?? false;

                // Drop-list cells show only the pick-up rule colours: grey for None, blue tint for
                // Always, red overlay for Never. The early return skips the hover, selection and
                // lock colours.
                if (Grid.GridType == GridType.DropItem)
                {
                    RarityBackground.IsVisible = true;

                    RarityBackground.ForeColour = System.Drawing.Color.Gray;

                    switch (filter?.Rule ?? PickUpRule.None)
                    {
                        case PickUpRule.None:
                            BorderColour = System.Drawing.Color.Gray;
                            BackColour = System.Drawing.Color.Empty;
                            ColourFilter.BackColour = System.Drawing.Color.Empty;
                            break;
                        case PickUpRule.Always:
                            BorderColour = System.Drawing.Color.DodgerBlue;
                            ColourFilter.BackColour = System.Drawing.Color.Empty;
                            BackColour = System.Drawing.Color.FromArgb(55, System.Drawing.Color.DodgerBlue);
                            break;
                        case PickUpRule.Never:
                            BorderColour = System.Drawing.Color.Red;
                            BackColour = System.Drawing.Color.Empty;
                            ColourFilter.BackColour = System.Drawing.Color.FromArgb(125, System.Drawing.Color.IndianRed);
                            break;
                    }
                    return;
                }
                else
                {
                    RarityBackground.IsVisible = true;

                    // A rarity missing from RarityColours falls back to yellow for the tint, but
                    // to gray for the border further below.
                    RarityBackground.ForeColour = Globals.RarityColours.TryGetValue(Item.Info.Rarity, out System.Drawing.Color foreColour) ? foreColour : System.Drawing.Color.Yellow;

                    // Single items show no number. A stack of 0 still shows "0" so that empty
                    // stacks are visible.
                    if (Item.Amount > 1 || Item.Amount == 0)
                    {
                        // Cases are matched from top to bottom. For example, 1500 gives "1.5K",
                        // 2,500,000 gives "2.5M", 1000 gives "1000", and exactly 1,000,000 falls
                        // into the K case and gives "1,000K".
                        AmountLabel.Text = Item.Amount switch
                        {
                            > 1000000 and <= 1000000000 => $"{Item.Amount / 1000000d:#,##0.#}M",
                            > 1000000000 => $"{Item.Amount / 1000000000d:#,##0.#}B",
                            <= 1000 => Item.Amount.ToString(),
                            _ => $"{Item.Amount / 1000d:#,##0.#}K",
                        };
                    }
                    else
                        AmountLabel.Text = string.Empty;

                    // A blue tint marks items that carry stats of their own.
                    if (Item.Stats.Count > 0)
                        BackColour = System.Drawing.Color.FromArgb(55, System.Drawing.Color.DodgerBlue);
                    else
                        BackColour = System.Drawing.Color.Empty;

                    // The new marker takes priority over the locked marker when both apply.
                    if (Item.IsNew)
                    {
                        NewLockedImage.IsVisible = true;
                        NewLockedImage.Index = 70;
                    }
                    else if (Item.IsLocked)
                    {
                        NewLockedImage.IsVisible = true;
                        NewLockedImage.Index = 71;
                    }
                    else
                        NewLockedImage.IsVisible = false;

                    // Shown only in grids that check requirements, when the scene reports that the
                    // player does not meet the item's requirements.
                    RestrictedImage.IsVisible = Grid.CheckRequirements && !Scene.MeetRequirement(Item.Info);
                }
            }

            // The hovered cell gets a lime border. Otherwise the border uses the rarity colour, or
            // gray for an empty cell.
            if (FinalEnabled && Manager.MouseControl == this)
                BorderColour = System.Drawing.Color.Lime;
            else if (Item != null)
                BorderColour = Globals.RarityColours.TryGetValue(Item.Info.Rarity, out System.Drawing.Color borderColour) ? borderColour : System.Drawing.Color.Gray;
            else
                BorderColour = System.Drawing.Color.Gray;

            // Selection replaces the hover and rarity border. In the else branch the overlay is
            // cleared, which also clears any overlay set above.
            if (IsSelected)
            {
                ColourFilter.BackColour = System.Drawing.Color.FromArgb(125, System.Drawing.Color.Coral);
                BorderColour = System.Drawing.Color.Yellow;
            }
            else
                ColourFilter.BackColour = System.Drawing.Color.Empty;



            // Items held locked by the scene are drawn with a red overlay that covers up the
            // selection colours, except in linked grids.
            if (!Grid.LinkedGrid && Scene.LockedItems.Any(x => x == Item?.Id))
            {
                ColourFilter.BackColour = System.Drawing.Color.FromArgb(125, System.Drawing.Color.IndianRed);
                BorderColour = System.Drawing.Color.Red;
            }

            // In guild storage, an item this character has a pending request for is drawn dark
            // blue. Because this check runs last, it overrides the lock and selection colours.
            if (Scene.Connected && Grid.GridType == GridType.GuildStorage && Scene.GuildWindow.Guild != null)
            {
                if(Item != null && Scene.GuildWindow.Guild.GuildRequests.Any(x => x.ItemId == Item.Id && x.CharacterId == Scene.User.CharacterId))
                {
                  ColourFilter.BackColour = System.Drawing.Color.FromArgb(55, System.Drawing.Color.DarkBlue);
                  BorderColour = System.Drawing.Color.DodgerBlue;
                }
                
            }
            
        }

        /// <summary>
        /// Item and BackImage changes reach this method through SetProperty, and the display is
        /// redrawn straight away.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "Item":
                case "BackImage":
                case "IsSelected":
                    UpdateDisplay();
                    // While the mouse is over this cell, leaving and entering again runs the hover
                    // logic once more, so Scene.MouseItem points at the new item.
                    if (this == Manager.MouseControl)
                    {
                        //to update tooltip if details change while mouse is hovering over item
                        OnMouseLeave();
                        OnMouseEnter();
                    }
                    break;
            }
        }

        #endregion
    }
}
