/*
 * Shows the active hero's bag and worn gear in a movable window, with a figure built from the
 * equipped items. Apply takes a server HeroInventory message, replaces the contents of both item
 * grids, redraws them and then rebuilds the figure from the equipped weapon, armour and helmet.
 * UpdateHeroAppearance takes gender from Scene.HeroWindow.Info, so the hero window's own Apply has
 * to have run for gender and head images to be right. The auto-potion checkbox and the percent box
 * each enqueue a SetHeroAutoPot request whenever their value changes, with the threshold clamped
 * to 10–90.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Hero bag + gear (same look as your character bag) for the active hero.
    /// </summary>
    public sealed class HeroInventoryWindow : DXWindowControl
    {
        private const float BagLabelHeight = 20F;

        private readonly DXCheckControl _autoPotCheck;
        private readonly DXNumberBox<int> _autoPotPercentBox;
        /// <summary>
        /// Body image for the figure, switched between index 100 (male) and 101 (otherwise) in
        /// UpdateHeroAppearance.
        /// </summary>
        private readonly DXImageControl _characterModel;
        private readonly DXImageControl _armourModel;
        /// <summary>
        /// Overlay images are drawn from the Component library, offset by the same (8, -54) so they
        /// stack on top of each other.
        /// </summary>
        private readonly DXImageControl _weaponModel;
        private readonly DXImageControl _headModel;

        public GameScene Scene { get; }
        public ItemGridControl InventoryGrid { get; }
        public ItemGridControl EquipmentGrid { get; }

        public HeroInventoryWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.Text = "Hero Gear";
            Footer.IsVisible = false;
            IsVisible = false;
            XPivot = 0.5F;
            XPercent = 0.55F;
            YPivot = 0.5F;
            YPercent = 0.5F;
            CanMove = true;
            AutoSetClientWidth(20, 620);
            AutoSetClientHeight(20, 420);

            DXLabelControl invLabel = new DXLabelControl(ClientArea)
            {
                X = 210, Y = 8, Width = 180, Height = BagLabelHeight,
                Text = "Bag (double-click gear to equip)",
                FontColour = Color.Gold,
            };

            DXControl modelArea = new DXControl(ClientArea)
            {
                X = 10, Y = 8, Width = 190, Height = 330, IsInteractable = false,
            };

            _characterModel = new DXImageControl(modelArea)
            {
                X = 140, Y = 120, XPivot = 0.5F, Index = 100, IsInteractable = false,
            };
            _armourModel = new DXImageControl(modelArea)
            {
                X = 8, Y = -54, Library = scene.Envir.GetLibrary(DXImageFile.Component), IsInteractable = false,
            };
            _weaponModel = new DXImageControl(modelArea)
            {
                X = 8, Y = -54, Library = scene.Envir.GetLibrary(DXImageFile.Component), IsInteractable = false,
            };
            _headModel = new DXImageControl(modelArea)
            {
                X = 8, Y = -54, IsInteractable = false,
            };

            // AutoGrid is off, so the 17 cells in one row are not laid out automatically;
            // ConfigureEquipmentSlot gives each cell its pixel position and slot.
            // CheckRequirements is off for this grid.
            EquipmentGrid = new ItemGridControl(ClientArea, scene)
            {
                GridType = GridType.HeroEquipment,
                X = 15,
                Y = 15,
                Width = 265,
                Height = 310,
                AutoGrid = false,
                GridLength = 17,
                GridWidth = 17,
                GridHeight = 1,
                CheckRequirements = false,
            };

            EquipmentGrid.ScrollBar.IsVisible = false;
            EquipmentGrid.GridBorder.BorderColour = Color.Empty;
            EquipmentGrid.PassThrough = true;
            // Indices 0–16 cover every one of the 17 cells. Left and right bracelets share back
            // image 180, and the two rings share 140.
            ConfigureEquipmentSlot(0, 135, 0, EquipmentSlot.Weapon, 30);
            ConfigureEquipmentSlot(1, 180, 0, EquipmentSlot.Armour, 60);
            ConfigureEquipmentSlot(2, 225, 0, EquipmentSlot.Helmet, 100);
            ConfigureEquipmentSlot(3, 225, 45, EquipmentSlot.Torch, 130);
            ConfigureEquipmentSlot(4, 0, 90, EquipmentSlot.Necklace, 237);
            ConfigureEquipmentSlot(5, 0, 135, EquipmentSlot.BraceletL, 180);
            ConfigureEquipmentSlot(6, 225, 135, EquipmentSlot.BraceletR, 180);
            ConfigureEquipmentSlot(7, 0, 180, EquipmentSlot.RingL, 140);
            ConfigureEquipmentSlot(8, 225, 180, EquipmentSlot.RingR, 140);
            ConfigureEquipmentSlot(9, 0, 270, EquipmentSlot.Amulet, 259);
            ConfigureEquipmentSlot(10, 45, 270, EquipmentSlot.Belt, 466);
            ConfigureEquipmentSlot(11, 135, 270, EquipmentSlot.Boots, 550);
            ConfigureEquipmentSlot(12, 180, 270, EquipmentSlot.Stone, 560);
            ConfigureEquipmentSlot(13, 225, 270, EquipmentSlot.Mount, 640);
            ConfigureEquipmentSlot(14, 90, 270, EquipmentSlot.Emblem, 2924);
            ConfigureEquipmentSlot(15, 0, 0, EquipmentSlot.Mask, 1170);
            ConfigureEquipmentSlot(16, 45, 0, EquipmentSlot.Fashion, 2890);

            // Ten bag cells in a 5-by-2 grid. AutoSort is off, so items stay in the order the
            // server list supplies.
            InventoryGrid = new ItemGridControl(ClientArea, scene)
            {
                GridType = GridType.HeroInventory,
                X = 300,
                Y = 32,
                GridWidth = 5,
                GridHeight = 2,
                GridLength = 10,
                AutoSort = false,
            };

            // Starts checked. The PropertyChanged handler is attached after this initializer, so
            // the starting value does not send a request.
            _autoPotCheck = new DXCheckControl(ClientArea)
            {
                X = 12,
                Y = 348,
                Height = 22,
                Checked = true,
            };
            // Either control's change sends both current settings, because SendAutoPot reads both
            // controls at the time it sends.
            _autoPotCheck.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Checked")
                    SendAutoPot();
            };

            DXLabelControl autoHpLabel = new DXLabelControl(ClientArea)
            {
                X = _autoPotCheck.Area.Right + 6,
                Y = 348,
                Width = 120,
                Height = 22,
                Text = "Auto HP below",
                FontColour = Color.LightGray,
            };

            _autoPotPercentBox = new DXNumberBox<int>(ClientArea, 50, 90)
            {
                X = 150, Y = 346, Width = 70,
            };
            _autoPotPercentBox.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Value")
                    SendAutoPot();
            };

            DXLabelControl pctLabel = new DXLabelControl(ClientArea)
            {
                X = _autoPotPercentBox.Area.Right + 4,
                Y = 348,
                Width = 20,
                Height = 22,
                Text = "%",
                FontColour = Color.LightGray,
            };

            // The grids overlap the non-interactable figure area. Raising them last keeps their
            // cells drawn above the figure and the labels.
            EquipmentGrid.BringToFront();
            InventoryGrid.BringToFront();
        }

        /// <summary>
        /// Writes directly into cell index of EquipmentGrid, so index must be below its GridLength
        /// of 17. The slot is stored as the enum's int value, which UpdateHeroAppearance matches
        /// against UserItem.Slot.
        /// </summary>
        private void ConfigureEquipmentSlot(int index, float x, float y, EquipmentSlot slot, int backImage)
        {
            EquipmentGrid[index].X = x;
            EquipmentGrid[index].Y = y;
            EquipmentGrid[index].Slot = (int)slot;
            EquipmentGrid[index].BackImage = backImage;
        }

        /// <summary>
        /// Clear then AddRange replaces both lists rather than merging them. The appearance step
        /// must come after the grids are filled, because it reads EquipmentGrid.Items.
        /// </summary>
        public void Apply(HeroInventory info)
        {
            InventoryGrid.Items.Clear();
            InventoryGrid.Items.AddRange(info.Inventory);

            EquipmentGrid.Items.Clear();
            EquipmentGrid.Items.AddRange(info.Equipment);

            InventoryGrid.UpdateDisplay();
            EquipmentGrid.UpdateDisplay();

            UpdateHeroAppearance();

            // These assignments raise the handlers wired in the constructor, so a change here can
            // enqueue a SetHeroAutoPot carrying the values just received.
            _autoPotCheck.Checked = info.AutoPot;
            // Out-of-range server values are pulled into 10–90: 5 becomes 10, and 95 becomes 90.
            _autoPotPercentBox.Value = Math.Clamp(info.AutoHPPercent, 10, 90);
        }

        public void UpdateHeroAppearance()
        {
            HeroInformation? hero = Scene.HeroWindow.Info;
            // Without a hero record, gender and body image keep whatever they last held.
            if (hero is { HasHero: true })
            {
                EquipmentGrid.DisplayGender = hero.Gender;
                _characterModel.Index = hero.Gender == MirGender.Male ? 100 : 101;
            }

            // FirstOrDefault returns null when a slot is empty; the matching overlay is then
            // hidden below.
            UserItem? weapon = EquipmentGrid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Weapon);
            UserItem? armor = EquipmentGrid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Armour);
            UserItem? helmet = EquipmentGrid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Helmet);
            _weaponModel.Index = EquipmentGrid.GetImage(weapon);
            _armourModel.Index = EquipmentGrid.GetImage(armor);
            _weaponModel.IsVisible = weapon != null;
            _armourModel.IsVisible = armor != null;

            // A helmet's DefaultImage from the Component library takes priority. With no helmet, a
            // bare head is shown from the interface library (130 male, 140 otherwise). With
            // neither a helmet nor a hero, the head image is left unchanged.
            if (helmet != null)
            {
                _headModel.Library = Scene.Envir.GetLibrary(DXImageFile.Component);
                _headModel.Index = helmet.Info.DefaultImage;
            }
            else if (hero is { HasHero: true })
            {
                _headModel.Library = Manager.InterfaceLibrary;
                _headModel.Index = hero.Gender == MirGender.Male ? 130 : 140;
            }
        }

        /// <summary>
        /// Clamps again before sending, so the request stays within 10–90 even if the box holds a
        /// value outside that range.
        /// </summary>
        private void SendAutoPot()
        {
            Scene.Envir.Enqueue(new SetHeroAutoPot
            {
                AutoPot = _autoPotCheck.Checked,
                AutoHPPercent = Math.Clamp(_autoPotPercentBox.Value, 10, 90),
            });
        }
    }
}
