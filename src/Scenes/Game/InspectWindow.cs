/*
 * Builds a read-only character inspection window that shows another player's name, guild,
 * equipment and a layered paper-doll picture. The constructor creates every control once and
 * places it relative to the name labels. It also turns a one-row item grid into a hand-placed
 * equipment layout. Whoever fills the window must load Grid.Items and set Hair before calling
 * UpdateCharacter. That method reads the grid's display gender and equipped items to choose the
 * body, weapon, armour, glow and head images. The window starts hidden.
 */
using DXLibrary.Controls;
using System.Drawing;
using System.Windows.Forms;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using DXLibrary.Envir;
using System.ComponentModel;
using System.Linq;

namespace Game.Scenes.Game
{
    public class InspectWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        public DXLabelControl NameLabel;

        public DXLabelControl GuildNameLabel;

        public DXImageControl CharacterModel;

        public DXImageControl WeaponModel;

        public DXImageControl ArmourGlow;

        public DXImageControl ArmourModel;

        public DXImageControl HeadModel;

        public DXLabelControl CollectionLabel;
        public ItemGridControl Grid;

        /// <summary>
        /// Offset added to the interface-library head image base when no helmet is equipped; it is
        /// only read in UpdateCharacter.
        /// </summary>
        public int Hair;
        public MirClass Class;
        public int Level;

        #endregion

        #region Controls
        /// <summary>
        /// Layout values such as GuildNameLabel.Area.Bottom are read once here, so later text or
        /// font changes do not move the controls below them.
        /// </summary>
        public InspectWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.CharacterInfo;
            Footer.IsVisible = false;

            IsVisible = false;

            NameLabel = new DXLabelControl(ClientArea)
            {
                XPivot = 0.5F,
                XPercent = 0.5F,
                Y = 10,
                Text = "-",
                FontSize = 20,
                FontColour = Color.Cornsilk
            };

            // Placed directly under NameLabel using that label's size at construction time.
            GuildNameLabel = new DXLabelControl(ClientArea)
            {
                XPivot = 0.5F,
                XPercent = 0.5F,
                Y = NameLabel.Area.Bottom,
                Text = "-",
                FontColour = Color.Cornsilk
            };
            // Copies whatever the label currently shows, including the "-" placeholder when no
            // guild text has been set.
            GuildNameLabel.MouseClick += (a, b) => Clipboard.SetText(GuildNameLabel.Text);

            // XPivot 0.5 makes X = 140 the horizontal centre of the body image rather than its
            // left edge.
            CharacterModel = new DXImageControl(ClientArea)
            {
                X = 140,
                Y = 100 + GuildNameLabel.Area.Bottom,
                XPivot = 0.5F,
                Index = 100,
            };

            // The glow, armour, weapon and head layers share one origin (X 8, 74 px above the
            // guild label's bottom) so their images line up over each other; the glow is drawn
            // with blending.
            ArmourGlow = new DXImageControl(ClientArea)
            {
                X = 8,
                Y = -74 + GuildNameLabel.Area.Bottom,
                Library = Scene.Envir.GetLibrary(DXImageFile.MixedGood),
                Blend = true,
            };

            ArmourModel = new DXImageControl(ClientArea)
            {
                X = 8,
                Y = -74 + GuildNameLabel.Area.Bottom,
                Library = Scene.Envir.GetLibrary(DXImageFile.MixedEquipment),
            };

            WeaponModel = new DXImageControl(ClientArea)
            {
                X = 8,
                Y = -74 + GuildNameLabel.Area.Bottom,
                Library = Scene.Envir.GetLibrary(DXImageFile.MixedEquipment),
            };

            // No library is set here because UpdateCharacter switches HeadModel between the
            // equipment library and the interface library on every call.
            HeadModel = new DXImageControl(ClientArea)
            {
                X = 8,
                Y = -74 + GuildNameLabel.Area.Bottom,
            };

            // The grid is one row of 17 cells with the scrollbar and border hidden. Each cell is
            // then moved by hand below, so GridWidth and GridHeight only decide how many cells
            // exist, not where they appear.
            Grid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.Inspect,
                X = 15,
                Y = 15 + GuildNameLabel.Area.Bottom,
                Width = 265,
                Height = 310,
                GridLength = 17,
                GridWidth = 17,
                GridHeight = 1,

                PassThrough = true,
                ReadOnly = true,
            };

            Grid.ScrollBar.IsVisible = false;
            Grid.GridBorder.BorderColour = Color.Empty;

            // Cells sit on a 45 px step: the top row at Y 0, the side columns at X 0 and X 225,
            // and the bottom row at Y 270. Slot ties each cell to the equipment slot whose item it
            // shows.
            Grid[Equipment.Weapon].X = 135;
            Grid[Equipment.Weapon].Y = 0;
            Grid[Equipment.Weapon].Slot = (int)EquipmentSlot.Weapon;
            Grid[Equipment.Weapon].BackImage = 30;

            Grid[Equipment.Shield].X = 180;
            Grid[Equipment.Shield].Y = 0;
            Grid[Equipment.Shield].Slot = (int)EquipmentSlot.Shield;
            Grid[Equipment.Shield].BackImage = 60;

            Grid[Equipment.RingL].X = 225;
            Grid[Equipment.RingL].Y = 0;
            Grid[Equipment.RingL].Slot = (int)EquipmentSlot.RingL;
            Grid[Equipment.RingL].BackImage = 100;

            Grid[Equipment.RingR].X = 225;
            Grid[Equipment.RingR].Y = 45;
            Grid[Equipment.RingR].Slot = (int)EquipmentSlot.RingR;
            Grid[Equipment.RingR].BackImage = 130;

            Grid[Equipment.Necklace].X = 0;
            Grid[Equipment.Necklace].Y = 90;
            Grid[Equipment.Necklace].Slot = (int)EquipmentSlot.Necklace;
            Grid[Equipment.Necklace].BackImage = 237;

            Grid[Equipment.BraceletL].X = 0;
            Grid[Equipment.BraceletL].Y = 135;
            Grid[Equipment.BraceletL].Slot = (int)EquipmentSlot.BraceletL;
            Grid[Equipment.BraceletL].BackImage = 180;

            Grid[Equipment.BraceletR].X = 225;
            Grid[Equipment.BraceletR].Y = 135;
            Grid[Equipment.BraceletR].Slot = (int)EquipmentSlot.BraceletR;
            Grid[Equipment.BraceletR].BackImage = 180;

            Grid[Equipment.ShoulderL].X = 0;
            Grid[Equipment.ShoulderL].Y = 180;
            Grid[Equipment.ShoulderL].Slot = (int)EquipmentSlot.ShoulderL;
            Grid[Equipment.ShoulderL].BackImage = 140;

            Grid[Equipment.ShoulderR].X = 225;
            Grid[Equipment.ShoulderR].Y = 180;
            Grid[Equipment.ShoulderR].Slot = (int)EquipmentSlot.ShoulderR;
            Grid[Equipment.ShoulderR].BackImage = 140;

            Grid[Equipment.Boots].X = 0;
            Grid[Equipment.Boots].Y = 270;
            Grid[Equipment.Boots].Slot = (int)EquipmentSlot.Boots;
            Grid[Equipment.Boots].BackImage = 259;

            Grid[Equipment.Stone].X = 45;
            Grid[Equipment.Stone].Y = 270;
            Grid[Equipment.Stone].Slot = (int)EquipmentSlot.Stone;
            Grid[Equipment.Stone].BackImage = 466;

            Grid[Equipment.Tattoo].X = 90;
            Grid[Equipment.Tattoo].Y = 270;
            Grid[Equipment.Tattoo].Slot = (int)EquipmentSlot.Tattoo;
            Grid[Equipment.Tattoo].BackImage = 2924;

            Grid[Equipment.Belt].X = 135;
            Grid[Equipment.Belt].Y = 270;
            Grid[Equipment.Belt].Slot = (int)EquipmentSlot.Belt;
            Grid[Equipment.Belt].BackImage = 550;

            Grid[Equipment.Helmet].X = 180;
            Grid[Equipment.Helmet].Y = 270;
            Grid[Equipment.Helmet].Slot = (int)EquipmentSlot.Helmet;
            Grid[Equipment.Helmet].BackImage = 560;

            Grid[Equipment.Armour].X = 225;
            Grid[Equipment.Armour].Y = 270;
            Grid[Equipment.Armour].Slot = (int)EquipmentSlot.Armour;
            Grid[Equipment.Armour].BackImage = 640;

            // Mount and Medal share the top row with Weapon, Shield and RingL, taking X 0 and 45
            // to the left of them.
            Grid[Equipment.Mount].X = 0;
            Grid[Equipment.Mount].Y = 0;
            Grid[Equipment.Mount].Slot = (int)EquipmentSlot.Mount;
            Grid[Equipment.Mount].BackImage = 1170;

            Grid[Equipment.Medal].X = 45;
            Grid[Equipment.Medal].Y = 0;
            Grid[Equipment.Medal].Slot = (int)EquipmentSlot.Medal;
            Grid[Equipment.Medal].BackImage = 2890;

            // Placed 10 px under the grid; it is not clickable and starts at a count of zero.
            CollectionLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = Grid.Area.Bottom + 10,
                Text = "Collections: 0",
                IsInteractable = false,
                FontColour = Color.Cornsilk,
            };

            // Must run after every child exists so the client area grows to cover all of them.
            AutoSetClientWidth();
            AutoSetClientHeight();
        }
        
        #endregion

        /// <summary>
        /// Rebuilds the paper-doll layers from the grid's current items and gender; it has to be
        /// called again whenever those or Hair change.
        /// </summary>
        public void UpdateCharacter()
        {
            // Body image is 99 plus the gender's enum value; for example, a value of 1 gives index
            // 100 and a value of 2 gives 101.
            CharacterModel.Index = 100 + (int)Grid.DisplayGender - 1;

            WeaponModel.Index = Grid.GetImage(Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Weapon));
            ArmourModel.Index = Grid.GetImage(Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Armour));
            // Only the four listed armour image indices have a glow image; any other armour index
            // sets the glow to -1.
            ArmourGlow.Index = ArmourModel.Index switch { 85 => 300, 86 => 301, 595 => 302, 605 => 303, _ => -1 };
            UserItem helmet = Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Helmet);
            // A worn helmet replaces the hair image with the helmet's own equipment image.
            if (helmet != null)
            {
                HeadModel.Library = Scene.Envir.GetLibrary(DXImageFile.MixedEquipment);
                HeadModel.Index = helmet.Info.DefaultImage;
            }
            else
            {
                HeadModel.Library = Manager.InterfaceLibrary;
                // With no helmet the base index depends on gender, e.g. a male with Hair 3 gets
                // interface image 133 and a non-male gets 143.
                HeadModel.Index = (Grid.DisplayGender == MirGender.Male ? 130 : 140) + Hair;
            }
        }
    }
}
