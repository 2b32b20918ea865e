/*
 * Builds and refreshes a character-information window anchored to the top-right corner of its
 * parent, with a Character tab and a Stats tab. The Character tab layers body, glow, armour,
 * weapon and head images next to a 17-cell equipment grid whose cells are placed by hand and bound
 * to equipment slots. UpdateCharacter reads the grid's items and display gender to pick those
 * images. The Stats tab is a column of caption and value label pairs in a scrolling container.
 * Rows tied to a StatType are kept in StatLabels so that UpdateStats can fill them from the user's
 * stats each time Show runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DXLibrary.Controls;
using Game.Models;
using Shared;
using Shared.Enums;
using Shared.Models;
using SlimDX.Direct3D9;
using SlimDX.DirectInput;
using C = System.Windows.Forms;

namespace Game.Scenes.Game
{
    /// <summary>
    /// The constructor builds both pages before anything else runs, and UpdateCharacter and
    /// UpdateStats rely on that, since they dereference the controls those builders create.
    /// </summary>
    public class CharacterWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        #region CharacterPage

        /// <summary>
        /// CharacterModel sits at (140,100), centred on its X, while the other four images share
        /// the offset (8,-74). All five get their image indices from UpdateCharacter.
        /// </summary>
        public DXImageControl CharacterModel;
        public DXImageControl WeaponModel;
        public DXImageControl ArmourModel;
        public DXImageControl ArmourGlow;
        public DXImageControl HeadModel;

        #endregion

        #region StatsPage

        public DXControl StatsContainer;
        public DXLabelControl LevelLabel, ExperienceLabel, ClassLabel, PKPointsLabel, HandWeightLabel, BodyWeightLabel, AttackSpeedLabel, CastSpeedLabel;
        /// <summary>
        /// Holds the value labels keyed by the stat they show. CreateStatLabel fills it for every
        /// row whose StatType is not None, and UpdateStats reads it. Rows made with None are
        /// reached only through the named label fields.
        /// </summary>
        public Dictionary<StatType, DXLabelControl> StatLabels = new Dictionary<StatType, DXLabelControl>();

        #endregion 

        public ItemGridControl Grid;

        public DXTabControl TabControl { get; set; }
        public DXTabPageControl CharacterPage { get; set; }
        public DXTabPageControl StatsPage { get; set; }

        public DateTime TorchTime { get; set; }
        #endregion

        public CharacterWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.CharacterInformation;
            Footer.IsVisible = false;

            IsVisible = false;

            // Pivot 1 at 100% of X aligns the window's right edge with its parent's right edge;
            // pivot 0 at 0% of Y pins it to the top.
            XPivot = 1;
            XPercent = 1;
            YPivot = 0;
            YPercent = 0;

            TabControl = new DXTabControl(ClientArea)
            {
                Width = 295,
                Height = 365,
            };

            CharacterPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Character };
            // ClipControls on the Stats page hides the part of StatsContainer that scrolls outside
            // the tab.
            StatsPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Stats, ClipControls = true };

            CreateCharacterPage();
            CreateStatsPage();

            // Runs last, once the tab control and both pages exist, so the client size is set
            // after all content is in place.
            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        private void CreateStatsPage()
        {
            // The container spans the page width minus the scrollbar's default size, leaving room
            // for the bar. Its Y is moved later to scroll the rows.
            StatsContainer = new DXControl(StatsPage) { WidthPercent = 1, Width = -DXScrollBarControl.DefaultSize };

            DXScrollBarControl scrollBar = new DXScrollBarControl(StatsPage, System.Windows.Forms.Orientation.Vertical);

            // y is the top of the next row. Each CreateStatLabel call returns that row's height,
            // and an extra 15 after a row opens a gap before the next group.
            float y = 10;
            DXLabelControl nameLabel, valueLabel;

            // Rows created with StatType.None get no StatLabels entry. Their caption comes from
            // the translation key set right after, and their value label is kept in a named field.
            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel);
            nameLabel.TranslationKey = LanguageKey.Level;
            LevelLabel = valueLabel;

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel);
            nameLabel.TranslationKey = LanguageKey.EXP;
            ExperienceLabel = valueLabel;

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel) + 15;
            nameLabel.TranslationKey = LanguageKey.Class;
            ClassLabel = valueLabel;

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel);
            nameLabel.TranslationKey = LanguageKey.PkPoints;
            PKPointsLabel = valueLabel;
            // PK points start at "0", while every other value label shows the "-" placeholder
            // until UpdateStats runs.
            valueLabel.Text = "0";

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel);
            nameLabel.TranslationKey = LanguageKey.HandWeight;
            HandWeightLabel = valueLabel;

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel) + 15;
            nameLabel.TranslationKey = LanguageKey.Equipment;
            BodyWeightLabel = valueLabel;

            // These rows are reached only through StatLabels, which CreateStatLabel fills, so the
            // out locals are not read after these calls. Min rows such as MinAC are later shown by
            // UpdateStats as a Min-Max range.
            y += CreateStatLabel(StatType.MinAC, y, out nameLabel, out valueLabel);
            y += CreateStatLabel(StatType.MinMAC, y, out valueLabel, out nameLabel) + 15;
            y += CreateStatLabel(StatType.FreeSpace, y, out nameLabel, out valueLabel);
            y += CreateStatLabel(StatType.Holy, y, out valueLabel, out nameLabel);
            y += CreateStatLabel(StatType.PoisonResist, y, out nameLabel, out valueLabel) + 15;
            y += CreateStatLabel(StatType.MinDC, y, out valueLabel, out nameLabel);
            y += CreateStatLabel(StatType.MinMC, y, out nameLabel, out valueLabel) + 15;
            y += CreateStatLabel(StatType.MinSC, y, out valueLabel, out nameLabel);
            y += CreateStatLabel(StatType.Accuracy, y, out nameLabel, out valueLabel);
            y += CreateStatLabel(StatType.Agility, y, out valueLabel, out nameLabel) + 15;
            y += CreateStatLabel(StatType.MaxHP, y, out nameLabel, out valueLabel);
            y += CreateStatLabel(StatType.MaxMP, y, out valueLabel, out nameLabel) + 15;
            y += CreateStatLabel(StatType.HpRate, y, out nameLabel, out valueLabel);
            y += CreateStatLabel(StatType.HpDrainRate, y, out valueLabel, out nameLabel) + 15;
            y += CreateStatLabel(StatType.MpRate, y, out nameLabel, out valueLabel);
            y += CreateStatLabel(StatType.MpDrainRate, y, out valueLabel, out nameLabel) + 15;

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel);
            nameLabel.TranslationKey = LanguageKey.AttackSpeed;
            AttackSpeedLabel = valueLabel;

            y += CreateStatLabel(StatType.None, y, out nameLabel, out valueLabel) + 15;
            nameLabel.TranslationKey = LanguageKey.CastSpeed;
            CastSpeedLabel = valueLabel;

            y += CreateStatLabel(StatType.ExperienceRate, y, out nameLabel, out valueLabel) + 15;

            // Height is the lowest child bottom plus a 10 pixel margin, so a last row ending at
            // 620 gives 630. That height becomes the scroll range, measured against the visible
            // page height.
            StatsContainer.Height = StatsContainer.Children.Max(x => x.Y + x.Height) + 10;
            scrollBar.MaxValue = StatsContainer.Height;
            scrollBar.VisibleValue = StatsPage.Area.Height;

            // Scrolling moves the container up by the bar's value. Value 0 shows the first row,
            // and larger values reveal lower rows under the page's clipping.
            scrollBar.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == "Value")
                    StatsContainer.Y = -scrollBar.Value;
            };

            // Wheel events over the rows are passed to the scrollbar, so the wheel scrolls the
            // list with the pointer over the rows and not only over the bar.
            StatsContainer.MouseWheel += (_, e) =>
            {
                scrollBar.DoMouseWheel(e);
            };
        }

        /// <summary>
        /// Adds one row at height y: a caption ending at the container's centre line and a value
        /// label starting 10 pixels right of it. It returns the taller of the two label heights,
        /// which the caller adds to y. A repeated StatType replaces the earlier StatLabels entry.
        /// </summary>
        public float CreateStatLabel(StatType statType, float y, out DXLabelControl nameLabel, out DXLabelControl valueLabel)
        {
            // XPivot 1 at 50% of X right-aligns the caption against the centre. Its text is the
            // stat's enum description, which callers override for None rows.
            nameLabel = new DXLabelControl(StatsContainer)
            {
                XPercent = 0.5f,
                XPivot = 1,
                Y = y,
                IsInteractable = false,
                Text = Scene.Envir.Language.GetEnumDescription(statType)
            };

            valueLabel = new DXLabelControl(StatsContainer)
            {
                XPercent = 0.5f,
                X = 10,
                Y = y,
                IsInteractable = false,
                Text = "-",
            };

            if (statType != StatType.None)
                StatLabels[statType] = valueLabel;

            return Math.Max(nameLabel.Height, valueLabel.Height);
        }

        private void CreateCharacterPage()
        {
            // Base body image. Index 100 is replaced by UpdateCharacter according to the displayed
            // gender.
            CharacterModel = new DXImageControl(CharacterPage)
            {
                X = 140, 
                Y = 100,
                XPivot = 0.5f,
                Index = 100
            };

            // Glow layer drawn with Blend set, using the equipment-effect library. UpdateCharacter
            // chooses its index from the armour image.
            ArmourGlow = new DXImageControl(CharacterPage)
            {
                X = 8, Y = -74,
                Library = Scene.Envir.GetLibrary(DXImageFile.EquipmentEffect),
                Blend = true,
            };

            ArmourModel = new DXImageControl(CharacterPage)
            {
                X = 8, Y = -74,
                Library = Scene.Envir.GetLibrary(DXImageFile.Equipment)
            };

            WeaponModel = new DXImageControl(CharacterPage)
            {
                X = 8, Y = -74,
                Library = Scene.Envir.GetLibrary(DXImageFile.Equipment)
            };

            // No library is set here. UpdateCharacter picks the equipment library when a helmet is
            // worn and the interface library for hair otherwise.
            HeadModel = new DXImageControl(CharacterPage)
            {
                X = 8, Y = -74
            };

            // The grid is created as seventeen cells in a single row, and each cell is then
            // positioned by hand at a multiple of CellSize, so the grid's own row layout and
            // scrollbar go unused.
            Grid = new ItemGridControl(CharacterPage, Scene)
            {
                GridType = GridType.Equipment,
                X = 15,
                Y = 15,
                Width = 265,
                Height = 310,
                GridLength = 17, GridWidth = 17, GridHeight = 1
            };

            Grid.ScrollBar.IsVisible = false;

            Grid.GridBorder.BorderColour = Color.Empty;
            Grid.PassThrough = true;

            // A cell's index and its equipment slot are separate, because each cell is bound to a
            // slot through Slot. Cell 14 holds the mount even though it is set up among the
            // bottom-row cells. The bottom row, six cells down, runs torch, stone, mount, boss
            // bracelet, boss necklace and boss ring from left to right.
            Grid[0].X = (ItemGridControl.CellSize * 3);
            Grid[0].Y = 0;
            Grid[0].Slot = (int)EquipmentSlot.Weapon;
            Grid[0].BackImage = 30;

            Grid[1].X = (ItemGridControl.CellSize * 4);
            Grid[1].Y = 0;
            Grid[1].Slot = (int)EquipmentSlot.Armour;
            Grid[1].BackImage = 60;

            Grid[2].X = (ItemGridControl.CellSize * 5);
            Grid[2].Y = 0;
            Grid[2].Slot = (int)EquipmentSlot.Helmet;
            Grid[2].BackImage = 100;

            Grid[3].X = (ItemGridControl.CellSize * 5);
            Grid[3].Y = (ItemGridControl.CellSize);
            Grid[3].Slot = (int)EquipmentSlot.Necklace;
            Grid[3].BackImage = 130;

            Grid[4].X = (ItemGridControl.CellSize * 0);
            Grid[4].Y = (ItemGridControl.CellSize * 2);
            Grid[4].Slot = (int)EquipmentSlot.BraceletL;
            Grid[4].BackImage = 237;

            Grid[5].X = (ItemGridControl.CellSize * 0);
            Grid[5].Y = (ItemGridControl.CellSize * 3);
            Grid[5].Slot = (int)EquipmentSlot.RingL;
            Grid[5].BackImage = 180;

            Grid[6].X = (ItemGridControl.CellSize * 5);
            Grid[6].Y = (ItemGridControl.CellSize * 3);
            Grid[6].Slot = (int)EquipmentSlot.RingR;
            Grid[6].BackImage = 180;

            Grid[7].X = (ItemGridControl.CellSize * 0);
            Grid[7].Y = (ItemGridControl.CellSize * 4);
            Grid[7].Slot = (int)EquipmentSlot.BraceletR;
            Grid[7].BackImage = 140;

            Grid[8].X = (ItemGridControl.CellSize * 5);
            Grid[8].Y = (ItemGridControl.CellSize * 4);
            Grid[8].Slot = (int)EquipmentSlot.Shoes;
            Grid[8].BackImage = 140;

            Grid[9].X = (ItemGridControl.CellSize * 0);
            Grid[9].Y = (ItemGridControl.CellSize * 6);
            Grid[9].Slot = (int)EquipmentSlot.Torch;
            Grid[9].BackImage = 259;

            Grid[10].X = (ItemGridControl.CellSize * 1);
            Grid[10].Y = (ItemGridControl.CellSize * 6);
            Grid[10].Slot = (int)EquipmentSlot.Stone;
            Grid[10].BackImage = 466;

            Grid[14].X = (ItemGridControl.CellSize * 2);
            Grid[14].Y = (ItemGridControl.CellSize * 6);
            Grid[14].Slot = (int)EquipmentSlot.Mount;
            Grid[14].BackImage = 2924;

            Grid[11].X = (ItemGridControl.CellSize * 3);
            Grid[11].Y = (ItemGridControl.CellSize * 6);
            Grid[11].Slot = (int)EquipmentSlot.BossBracelet;
            Grid[11].BackImage = 550;

            Grid[12].X = (ItemGridControl.CellSize * 4);
            Grid[12].Y = (ItemGridControl.CellSize * 6);
            Grid[12].Slot = (int)EquipmentSlot.BossNecklace;
            Grid[12].BackImage = 560;

            Grid[13].X = (ItemGridControl.CellSize * 5);
            Grid[13].Y = (ItemGridControl.CellSize * 6);
            Grid[13].Slot = (int)EquipmentSlot.BossRing;
            Grid[13].BackImage = 640;

            // The fashion and partner cells sit in columns 0 and 1 of the top row, left of the
            // weapon, armour and helmet cells in columns 3 to 5.
            Grid[15].X = 0;
            Grid[15].Y = 0;
            Grid[15].Slot = (int)EquipmentSlot.Fashion;
            Grid[15].BackImage = 1170;

            Grid[16].X = ItemGridControl.CellSize;
            Grid[16].Y = 0;
            Grid[16].Slot = (int)EquipmentSlot.Partner;
            Grid[16].BackImage = 2890;
        }

        /// <summary>
        /// Refreshes the paper-doll images from the grid's current contents. Weapon and armour
        /// indices come from Grid.GetImage applied to the first item in that slot, which is null
        /// when the slot is empty.
        /// </summary>
        public void UpdateCharacter()
        {
            // The body index counts from 100 by gender: a DisplayGender value of 1 gives 100, and
            // 2 gives 101.
            CharacterModel.Index = 100 + (int)Grid.DisplayGender - 1;
            WeaponModel.Index = Grid.GetImage(Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Weapon));
            ArmourModel.Index = Grid.GetImage(Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Armour));

            // Only four armour images have a glow. Any other armour index sets -1.
            ArmourGlow.Index = ArmourModel.Index switch
            {
                85 => 300,
                86 => 301,
                595 => 302,
                605 => 303,
                _ => -1
            };

            UserItem helmet = Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Helmet);

            if (helmet != null)
            {
                HeadModel.Library = Scene.Envir.GetLibrary(DXImageFile.Equipment);
                HeadModel.Index = helmet.Info.DefaultImage;
            }
            else
            {
                // Without a helmet, the head shows hair from the interface library: base 130 for
                // male and 140 otherwise, plus the user's Hair. A non-male character with Hair 2
                // gets 142.
                HeadModel.Library = Manager.InterfaceLibrary;
                HeadModel.Index = (Grid.DisplayGender == MirGender.Male ? 130 : 140) + Scene.User.Hair;
            }
        }

        /// <summary>Fills the Stats tab from the user; a Min stat row shows its range up to the Max stat.</summary>
        public void UpdateStats()
        {
            // Nothing is written until the scene has a user, so the labels keep their previous or
            // placeholder text.
            UserObject user = Scene.User;
            if (user == null) return;

            LevelLabel.Text = user.Level.ToString();
            ExperienceLabel.Text = $"{user.Experience:n0}/{user.MaxExperience:n0}";
            ClassLabel.Text = Scene.Envir.Language.GetEnumDescription(user.Class);
            PKPointsLabel.Text = user.PKPoints.ToString();
            // Weight rows show the carried weight over the matching limit stat.
            HandWeightLabel.Text = $"{user.HandWeight}/{user.Stats[StatType.WeaponWeight]}";
            BodyWeightLabel.Text = $"{user.BodyWeight}/{user.Stats[StatType.BagWeight]}";
            AttackSpeedLabel.Text = user.Stats[StatType.AttackSpeed].ToString();

            foreach (KeyValuePair<StatType, DXLabelControl> pair in StatLabels)
            {
                // A key whose name starts with Min is shown as a range with the stat named Max
                // plus the rest of the name, so MinAC at 3 with MaxAC at 7 shows "3-7". Enum.Parse
                // throws if no such member exists, so every Min stat registered in StatLabels
                // needs a Max counterpart.
                string name = pair.Key.ToString();
                pair.Value.Text = name.StartsWith("Min")
                    ? $"{user.Stats[pair.Key]}-{user.Stats[(StatType)Enum.Parse(typeof(StatType), "Max" + name.Substring(3))]}"
                    : user.Stats[pair.Key].ToString();
            }
        }

        public override void Show()
        {
            // Stats are refreshed after the base show so the window opens with current values, and
            // the scene is then told the character window opened.
            base.Show();
            UpdateStats();
            Scene.WindowOpened(WindowType.CharacterInfo);
        }
    }
}
