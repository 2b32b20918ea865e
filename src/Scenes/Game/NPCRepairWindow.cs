/*
 * Lets the player pick damaged equipment from the inventory or the worn-equipment grid, shows what
 * repairing it costs, and sends one repair request for the chosen items. The two source buttons
 * copy qualifying items into Grid, and each copy remembers the grid it came from. The confirm
 * button turns Grid into an NPCItemRepair packet and then empties it. UpdateTotal reads Grid to
 * show the gold cost. Show and Hide also move and toggle the scene's inventory, character and
 * storage windows, so opening this window docks the inventory on the right.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.Models;
using Shared.Enums;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class NPCRepairWindow : DXWindowControl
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

        #region InventoryButton

        public DXButtonControl InventoryButton;

        #endregion

        #region EquipmentButton

        public DXButtonControl EquipmentButton;

        #endregion

        #region ConfirmButton

        public DXButtonControl ConfirmButton;
        #endregion

        /// <summary>
        /// Builds a window pinned to the scene's top-left corner that cannot be moved and starts
        /// hidden. Each child is placed relative to the one created before it, so the creation
        /// order sets the layout.
        /// </summary>
        public NPCRepairWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.NPC_Repair;
            XPivot = 0;
            YPivot = 0;
            XPercent = 0;
            YPercent = 0;
            CanMove = false;
            CloseButton.IsVisible = false;
            Footer.IsVisible = false;
            IsVisible = false;
            
            InventoryButton = new DXButtonControl(ClientArea)
            {
                Y = 15f,
                X = 15f,
                Width = 120f,
                Height = 25f,
                LabelTranslationKey = LanguageKey.Inventory,
                Index = 13,
                Slice = new DXSlice(10)
            };
            InventoryButton.MouseClick += InventoryButtonOnMouseClick;

            EquipmentButton = new DXButtonControl(ClientArea)
            {
                Y = InventoryButton.Y,
                X = -10f,
                XPercent = 1f,
                XPivot = 1f,
                Width = 120f,
                Height = 25f,
                LabelTranslationKey = LanguageKey.Character,
                Index = 13,
                Slice = new DXSlice(10)
            };
            EquipmentButton.MouseClick += EquipmentButtonOnMouseClick;
            
            // The repair grid sits 10 pixels below the source buttons, and its entries are copies
            // of player items, not the items themselves.
            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.NPCRepair,
                X = 15f,
                Y = InventoryButton.Area.Bottom + 10f,
                GridWidth = 6,
                GridHeight = 5,
                GridLength = 60,
                LinkedGrid = true,
            };

            DXLabelControl totalRepairLabel = new DXLabelControl(ClientArea)
            {
                X = Grid.Area.Left,
                Y = Grid.Area.Bottom + 10f,
                Height = 25f,
                TranslationKey = LanguageKey.Total,
                FontColour = Title.FontColour
            };
            
            DXLabelControl costLabel = new DXLabelControl(ClientArea)
            {
                X = totalRepairLabel.X,
                Width = 75f,
                Y = totalRepairLabel.Area.Bottom + 10f,
                BorderColour = System.Drawing.Color.Gray,
                Height = 25f,
                TextXPercent = 0.95f,
                TextXPivot = 1f,
                TextYPivot = 0.5f,
                TextYPercent = 0.5f,
                TranslationKey = LanguageKey.Cost,
            };

            // Starts one pixel left of the cost caption's right edge so the two bordered boxes
            // share an edge. Its width is the grid width minus the caption width, so the pair
            // spans the grid. The text puts the gold item's Id tag before the amount.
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
            
            // Right-aligned 15 pixels in from the client edge and as wide as the total box, so it
            // sits directly under that box.
            ConfirmButton = new DXButtonControl(ClientArea)
            {
                Y = TotalCostLabel.Y + TotalCostLabel.Height + 10f,
                X = -15f,
                XPivot = 1f,
                XPercent = 1f,
                Width = TotalCostLabel.Width,
                Height = 25f,
                LabelTranslationKey = LanguageKey.Repair
            };
            ConfirmButton.MouseClick += ConfirmButtonOnMouseClick;

            // Sizing runs last, once every child has been placed.
            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        /// <summary>
        /// Copies each worn item that is below its maximum durability, is equipment, can be
        /// repaired and is not already in the repair grid.
        /// </summary>
        private void EquipmentButtonOnMouseClick(object sender, MouseEventArgs e)
        {
            foreach (UserItem item in Scene.CharacterWindow.Grid.Items)
            {
                if (item.Durability >= item.Info.Durability) continue;

                if (!item.Info.IsEquipment) continue;

                if (!item.Info.CanRepair) continue;

                // Matching by Id stops repeated clicks from adding the same item twice.
                if (Grid.Items.Any(x => x.Id == item.Id)) continue;

                // The copy keeps the source grid, which the confirm step sends with each Id. Its
                // slot is chosen from the entries already in the repair grid, which grows by one
                // on each pass.
                UserItem repairItem = new UserItem(item)
                {
                    Grid = item.Grid,
                    Slot = Functions.GetFreeSlot(Grid.Items),
                };
                
                Grid.Items.Add(repairItem);
            }
            
            Grid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        /// <summary>
        /// Same filter and copy steps as the equipment button, but it reads the inventory grid.
        /// </summary>
        private void InventoryButtonOnMouseClick(object sender, MouseEventArgs e)
        {
            foreach (UserItem item in Scene.InventoryWindow.Grid.Items)
            {
                if (item.Durability >= item.Info.Durability) continue;

                if (!item.Info.IsEquipment) continue;

                if (!item.Info.CanRepair) continue;

                if (Grid.Items.Any(x => x.Id == item.Id)) continue;

                UserItem repairItem = new UserItem(item)
                {
                    Grid = item.Grid,
                    Slot = Functions.GetFreeSlot(Grid.Items),
                };
                
                Grid.Items.Add(repairItem);
            }
            
            Grid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        private void ConfirmButtonOnMouseClick(object sender, MouseEventArgs e)
        {
            if (Grid.Items.Count == 0) return;
            
            // Each entry sends only its Id and source grid; durability and cost are not sent.
            NPCItemRepair packet = new NPCItemRepair
            {
                Repairs = Grid.Items.Select(x => new ItemGrid { Id = x.Id, Grid = x.Grid }).ToList()
            };
            
            Scene.Envir.Enqueue(packet);
            
            // The grid is cleared as soon as the request is queued, without waiting for a reply,
            // so a second click sends nothing until items are added again.
            Grid.Items.Clear();
            
            Grid.UpdateDisplay();
            Scene.UpdateDisplays();
        }

        /// <summary>
        /// Closing also hides the inventory and storage windows and moves the inventory back to
        /// 0,0, undoing the placement made in Show.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            
            Scene.InventoryWindow.Hide();
            Scene.InventoryWindow.X = 0;
            Scene.InventoryWindow.Y = 0;
            
            Scene.StorageWindow.Hide();
        }

        public override void Show()
        {
            base.Show();
            
            Scene.InventoryWindow.Show();
            // Docks the inventory against the scene's right edge while this window occupies the
            // left.
            Scene.InventoryWindow.X = Scene.Width - Scene.InventoryWindow.Width;
            Scene.InventoryWindow.Y = 0;
            
            Scene.CharacterWindow.Hide();
        }
        
        /// <summary>
        /// The cost of each item is a third of its stack price, scaled by the share of durability
        /// lost, and weapons cost three times that. Example: price 900, max durability 100 and
        /// current durability 40 give 900/3/100*60 = 180, or 540 for a weapon. The int cast
        /// truncates the float result.
        /// </summary>
        public void UpdateTotal()
        {
            int cost = 0;
            
            foreach (UserItem item in Grid.Items)
            {
                if (item.IsWorthless) continue;
                
                int repairCost = (int)(item.GetPrice(item.Amount) / 3F / item.Info.Durability * (item.Info.Durability - item.Durability));
                
                if (item.Info.Type == ItemType.Weapon)
                {
                    repairCost *= 3;
                }
                
                cost += repairCost;
            }

            TotalCostLabel.Text = $"<ITEM={Scene.Envir.GoldItemInfo.Id}> {cost:n0}";
        }
    }
}
