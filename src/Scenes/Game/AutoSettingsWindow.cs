/*
 * Builds a tabbed window for the player's automatic potion, buff, return-to-town, town-service,
 * combat and auto-sell options, and keeps those options in step with a copy held elsewhere. The
 * window keeps two copies of every option: the checkbox and scroll-bar controls the player edits,
 * and plain properties holding the values last loaded or sent. LoadSettings fills the properties
 * from a received PlayerAutoSettings and pushes them into the controls. While the window is
 * visible, Process runs SaveSettings about once a second, and Hide runs it once more. When any
 * control differs from its property, the properties are refreshed from the controls and the whole
 * set is queued as a new PlayerAutoSettings.
 */
using System;
using System.Drawing;
using DXLibrary.Controls;
using Shared.Models;
using Shared.Enums;
using Shared.Network.Server;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Acts both as the on-screen editor and as an IPlayerAutoSettings value, so the shared
    /// CopyFromTo helper can copy options straight into it or out of it.
    /// </summary>
    public class AutoSettingsWindow : DXWindowControl, IPlayerAutoSettings
    {
        public GameScene Scene { get; }
        /// <summary>
        /// These option properties hold the last loaded or sent values rather than the live state
        /// of the controls; SaveSettings compares the two copies to decide whether anything needs
        /// sending.
        /// </summary>
        public bool UseAutoPotion { get; set; }
        /// <summary>
        /// Filled from HealthPotionBar, whose range is set to 0 through 100; a value of 0 or below
        /// makes the bar's label show the disabled text instead of a number.
        /// </summary>
        public int HealthPotionTrigger { get; set; }
        public int ManaPotionTrigger { get; set; }
        public bool UseAutoBuffs { get; set; }
        public bool UseBuffsInTown { get; set; }
        public bool NoHealthReturn { get; set; }
        public bool NoManaReturn { get; set; }
        public bool NoDurabilityReturn { get; set; }
        public bool NoAmuletReturn { get; set; }
        public bool NoPoisonReturn { get; set; }
        public bool BagFullReturn { get; set; }
        public bool AutoBuyTown { get; set; }
        public bool AutoRepairTown { get; set; }
        public bool AutoSellTown { get; set; }
        public bool AutoStoreTown { get; set; }
        public bool FollowLeader { get; set; }
        public bool KiteMonsters { get; set; }
        public bool AutoTTEnd { get; set; }
        public bool ReturnOnDeath { get; set; }
        public bool AutoSellAdded { get; set; }
        public bool AutoSellCollection1 { get; set; }
        public bool AutoSellCollection2 { get; set; }
        public bool AutoSellCollection3 { get; set; }
        public bool AutoSellCollection4 { get; set; }
        public bool AutoSellLuck1Necklace { get; set; }

        /// <summary>
        /// The four tab pages are created in the constructor and then filled by the matching Create
        /// methods.
        /// </summary>
        public DXTabPageControl PotionPage { get; }
        public DXTabPageControl BuffsPage { get; }
        public DXTabPageControl TownPage { get; }
        public DXTabPageControl GamePage { get; }

        /// <summary>
        /// Each control below is assigned inside one of the Create methods; until those methods
        /// run, the control properties are null and SaveSettings, SyncPropertiesFromUi and
        /// UpdateDisplay would fail.
        /// </summary>
        public DXCheckControl UseAutoPotionCheck { get; set; }
        public DXScrollBarControl HealthPotionBar { get; set; }
        public DXScrollBarControl ManaPotionBar { get; set; }
        public DXCheckControl UseAutoBuffsCheck { get; set; }
        public DXCheckControl UseBuffsInTownCheck { get; set; }
        public ItemGridControl AutoBuffsGrid { get; set; }
        public ItemGridControl AutoPotionsGrid { get; set; }
        public DXCheckControl NoHealthReturnCheck { get; set; }
        public DXCheckControl NoManaReturnCheck { get; set; }
        public DXCheckControl NoDurabilityReturnCheck { get; set; }
        public DXCheckControl NoAmuletReturnCheck { get; set; }
        public DXCheckControl NoPoisonReturnCheck { get; set; }
        public DXCheckControl BagFullReturnCheck { get; set; }
        public DXCheckControl AutoBuyTownCheck { get; set; }
        public DXCheckControl AutoRepairTownCheck { get; set; }
        public DXCheckControl AutoSellTownCheck { get; set; }
        public DXCheckControl AutoStoreTownCheck { get; set; }
        public DXCheckControl FollowLeaderCheck { get; set; }
        public DXCheckControl KiteMonstersCheck { get; set; }
        public DXCheckControl AutoTTEndCheck { get; set; }
        public DXCheckControl ReturnOnDeathCheck { get; set; }
        public DXCheckControl AutoSellAddedCheck { get; set; }
        public DXCheckControl AutoSellCollection1Check { get; set; }
        public DXCheckControl AutoSellCollection2Check { get; set; }
        public DXCheckControl AutoSellCollection3Check { get; set; }
        public DXCheckControl AutoSellCollection4Check { get; set; }
        public DXCheckControl AutoSellLuck1NecklaceCheck { get; set; }

        /// <summary>
        /// Game time before which Process will not check for changes; every check pushes it one
        /// second ahead, so checks run at most once a second.
        /// </summary>
        public DateTime SaveTime{ get; set; }

        /// <summary>
        /// Lays out the window, adds the tab control and help button, fills the pages, and sizes
        /// the client area to fit what was added.
        /// </summary>
        public AutoSettingsWindow(GameScene scene)
            : base(scene)
        {
            Scene = scene;
            Title.TranslationKey = LanguageKey.AutoSetting;
            Footer.IsVisible = false;
            // The window starts hidden, so Process makes no save checks until it is shown.
            IsVisible = false;

            // Holds the four pages in the order they are created below, which is the order their
            // tab buttons appear.
            var tabControl = new DXTabControl(ClientArea)
            {
                X = 10,
                Width = 460,
                Y = 10,
                Height = 260
            };

            PotionPage = new DXTabPageControl(tabControl)
            {
                ButtonTranslationKey = LanguageKey.AutoPotion
            };
            BuffsPage = new DXTabPageControl(tabControl)
            {
                ButtonTranslationKey = LanguageKey.AutoBuff
            };
            TownPage = new DXTabPageControl(tabControl)
            {
                ButtonTranslationKey = LanguageKey.AutoTown
            };
            GamePage = new DXTabPageControl(tabControl)
            {
                ButtonTranslationKey = LanguageKey.AutoSettingCombat
            };

            // The help window is created once here and captured by the click handler, so every
            // click toggles the same instance.
            var helpWindow = new AutoHuntingHelpWindow(Scene);
            // XPercent and XPivot of 1 with X of -10 anchor the button's right edge 10 pixels in
            // from the client area's right edge, level with the top of the tab control.
            var helpButton = new DXButtonControl(ClientArea)
            {
                X = -10,
                Y = tabControl.Y,
                XPercent = 1,
                XPivot = 1,
                Index = 17,
            };

            helpButton.MouseClick += (o, e) => helpWindow.Toggle();

            // The order of these calls matters: CreateBuffsPage reads UseAutoPotionCheck.X, which
            // is only assigned by CreateAutoPotionPage.
            CreateAutoPotionPage();
            CreateBuffsPage();
            CreateTownPage();
            CreateGamePage();

            // Runs after all pages are filled so the computed client size covers every child
            // control.
            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        /// <summary>
        /// Runs every frame; the SaveTime gate limits change checks to about once per second while
        /// the window is visible.
        /// </summary>
        public override void Process()
        {
            base.Process();

            // A hidden window skips the check entirely, so pending edits are flushed by Hide
            // rather than here.
            if (!IsVisible ||
                Manager.GameTime < SaveTime)
                return;

            // The next allowed check is scheduled before saving; for example, a check made at game
            // time t seconds blocks further checks until t + 1.
            SaveTime = Manager.GameTime.AddSeconds(1);
            SaveSettings();
        }

        /// <summary>
        /// Copies every control's current state into the option properties, making the two copies
        /// equal so the next SaveSettings returns early.
        /// </summary>
        public void SyncPropertiesFromUi()
        {
            UseAutoPotion = UseAutoPotionCheck.Checked;
            // The scroll-bar values are cast to int to fit the integer trigger properties;
            // SaveSettings applies the same cast so its comparison matches what is stored here.
            HealthPotionTrigger = (int)HealthPotionBar.Value;
            ManaPotionTrigger = (int)ManaPotionBar.Value;

            UseAutoBuffs = UseAutoBuffsCheck.Checked;
            UseBuffsInTown = UseBuffsInTownCheck.Checked;

            NoHealthReturn = NoHealthReturnCheck.Checked;
            NoManaReturn = NoManaReturnCheck.Checked;
            NoDurabilityReturn = NoDurabilityReturnCheck.Checked;
            NoAmuletReturn = NoAmuletReturnCheck.Checked;
            NoPoisonReturn = NoPoisonReturnCheck.Checked;
            BagFullReturn = BagFullReturnCheck.Checked;

            AutoBuyTown = AutoBuyTownCheck.Checked;
            AutoRepairTown = AutoRepairTownCheck.Checked;
            AutoSellTown = AutoSellTownCheck.Checked;
            AutoStoreTown = AutoStoreTownCheck.Checked;

            FollowLeader = FollowLeaderCheck.Checked;
            KiteMonsters = KiteMonstersCheck.Checked;
            AutoTTEnd = AutoTTEndCheck.Checked;
            ReturnOnDeath = ReturnOnDeathCheck.Checked;

            AutoSellAdded = AutoSellAddedCheck.Checked;
            AutoSellCollection1 = AutoSellCollection1Check.Checked;
            AutoSellCollection2 = AutoSellCollection2Check.Checked;
            AutoSellCollection3 = AutoSellCollection3Check.Checked;
            AutoSellCollection4 = AutoSellCollection4Check.Checked;
            AutoSellLuck1Necklace = AutoSellLuck1NecklaceCheck.Checked;
        }

        /// <summary>
        /// Opening the window delays the first change check by a second and lets the scene record
        /// that this window type is open.
        /// </summary>
        public override void Show()
        {
            base.Show();

            // Without this, a SaveTime left over from an earlier session could let Process check
            // immediately on the first visible frame.
            SaveTime = Manager.GameTime.AddSeconds(1);
            Scene.WindowOpened(WindowType.AutoSettingsBox);
        }

        /// <summary>
        /// Builds the potion tab: the on/off check, the health and mana threshold bars with their
        /// labels and icons, and a one-row potion grid, all inside a container centred on the page.
        /// </summary>
        private void CreateAutoPotionPage()
        {
            // Pivot and percent of 0.5 on both axes centre this container within the page; its
            // size is set by AutoSetSize at the end once all children exist.
            var layout = new DXControl(PotionPage)
            {
                XPivot = 0.5f,
                XPercent = 0.5f,
                YPivot = 0.5f,
                YPercent = 0.5f
            };

            // XPivot of 1 anchors the label by its right edge at X = 100, so the text ends there
            // and the check box placed at X + 10 starts 10 pixels to its right.
            var allowPotionsLabel = new DXLabelControl(layout)
            {
                X = 100,
                Y = 15,
                XPivot = 1,
                Height = 30,
                TextYPercent = .5f,
                TextYPivot = .5f,
                TranslationKey = LanguageKey.UseAutoPotion
            };

            // Taking Y and Height from the label keeps the check on the same row; the check image
            // is pinned left and vertically centred within that row.
            UseAutoPotionCheck = new DXCheckControl(layout)
            {
                X = allowPotionsLabel.X + 10,
                Y = allowPotionsLabel.Y,
                Width = 100,
                Height = allowPotionsLabel.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                    YPivot = .5F,
                    YPercent = .5F,
                }
            };

            // The health and mana rows are 60 pixels apart: health at Y = 60, mana at Y = 120,
            // leaving room below each label for its bar.
            var healthPotionTriggerLabel = new DXLabelControl(layout)
            {
                X = 100,
                Y = 60,
                XPivot = 1,
                Height = 30,
                TextYPercent = .5f,
                TextYPivot = .5f,
                TranslationKey = LanguageKey.AutoHp
            };

            var manaPotionTriggerLabel = new DXLabelControl(layout)
            {
                X = healthPotionTriggerLabel.X,
                Y = healthPotionTriggerLabel.Y + 60,
                XPivot = 1,
                Height = healthPotionTriggerLabel.Height,
                TextYPercent = .5f,
                TextYPivot = .5f,
                TranslationKey = LanguageKey.AutoMp
            };

            // Y is the label's vertical midpoint and YPivot is 0.5, so the icon is centred on the
            // label row; for the health row that is 60 + 30 / 2 = 75.
            var healthPotionImage = new DXImageControl(layout)
            {
                X = healthPotionTriggerLabel.X + 10,
                Y = healthPotionTriggerLabel.Y + healthPotionTriggerLabel.Height / 2,
                YPivot = 0.5F,
                Library = Scene.Envir.GetLibrary(DXImageFile.Mon3),
                Index = 9,
                UseOffSet = false,
            };

            var manaPotionImage = new DXImageControl(layout)
            {
                X = manaPotionTriggerLabel.X + 10,
                Y = manaPotionTriggerLabel.Y + manaPotionTriggerLabel.Height / 2,
                YPivot = 0.5F,
                Library = Scene.Envir.GetLibrary(DXImageFile.Mon3),
                Index = 11,
                UseOffSet = false,
            };

            // Placed 10 pixels right of the icon with YPivot 1 so its bottom sits on the icon's
            // midline, directly above the bar created next at the same Y.
            var healthPotionTriggerLabel2 = new DXLabelControl(layout)
            {
                X = healthPotionImage.Area.Right + 10,
                Y = healthPotionImage.Area.Top + healthPotionImage.Area.Height / 2,
                YPivot = 1f,
                TranslationKey = LanguageKey.DisableHealthPotion,
            };

            // MinValue 0 and MaxValue 100 set the range that HealthPotionTrigger ends up in after
            // SyncPropertiesFromUi; 0 is the value the label below treats as disabled.
            HealthPotionBar = new DXScrollBarControl(layout, System.Windows.Forms.Orientation.Horizontal)
            {
                X = healthPotionImage.Area.Right + 10,
                XPivot = 0f,
                XPercent = 0f,
                Width = 0 - healthPotionImage.Area.Right - 10,
                Y = healthPotionImage.Area.Top + healthPotionImage.Area.Height / 2,
                YPercent = 0f,
                YPivot = 0f,
                MinValue = 0,
                MaxValue = 100,
            };

            var manaPotionTriggerLabel2 = new DXLabelControl(layout)
            {
                X = manaPotionImage.Area.Right + 10,
                Y = manaPotionImage.Area.Top + manaPotionImage.Area.Height / 2,
                YPivot = 1f,
                TranslationKey = LanguageKey.DisableManaPotion,
            };

            ManaPotionBar = new DXScrollBarControl(layout, System.Windows.Forms.Orientation.Horizontal)
            {
                X = manaPotionImage.Area.Right + 10,
                XPivot = 0f,
                XPercent = 0f,
                Width = 0 - manaPotionImage.Area.Right - 10,
                Y = manaPotionImage.Area.Top + manaPotionImage.Area.Height / 2,
                YPercent = 0f,
                YPivot = 0f,
                MinValue = 0,
                MaxValue = 100,
            };

            // Keeps the text above the health bar in step with the bar: the disabled text at 0 or
            // below, otherwise the value-formatted text with the current value as its parameter.
            HealthPotionBar.PropertyChanged += (o, e) =>
            {
                // PropertyChanged is raised for other properties too; only a change to Value
                // should rewrite the label.
                if (e.PropertyName != nameof(DXScrollBarControl.Value))
                    return;

                // The branch is chosen from the bar's current value each time: moving the bar to 0
                // shows the disabled text, and moving it to 40 shows the value text with 40.
                if (HealthPotionBar.Value <= 0)
                {
                    healthPotionTriggerLabel2.TranslationKey = LanguageKey.DisableHealthPotion;
                }
                else
                {
                    healthPotionTriggerLabel2.TranslationKey = LanguageKey.AutoHpValue;
                    // The parameter array is replaced on each change so the label is formatted
                    // with the latest value.
                    healthPotionTriggerLabel2.TranslationParameters = new object[] {HealthPotionBar.Value};
                }
            };

            // Same rule as the health bar, for the mana bar and its own label and translation
            // keys.
            ManaPotionBar.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(DXScrollBarControl.Value))
                    return;

                if (ManaPotionBar.Value <= 0)
                {
                    manaPotionTriggerLabel2.TranslationKey = LanguageKey.DisableManaPotion;
                }
                else
                {
                    manaPotionTriggerLabel2.TranslationKey = LanguageKey.AutoMpValue;
                    manaPotionTriggerLabel2.TranslationParameters = new object[] {ManaPotionBar.Value};
                }
            };

            // AutoHeight lets the label grow with its translated text, and the grid below is
            // placed from this label's Y and Height, so a longer text pushes the grid down.
            var autoPotionHelpLabel = new DXLabelControl(layout)
            {
                AutoHeight = true,
                X = allowPotionsLabel.X,
                XPivot = 1,
                TextYPercent = .5f,
                TextYPivot = .5f,
                Y = manaPotionTriggerLabel.Area.Bottom + 15,
                TranslationKey = LanguageKey.AutoBuffHelp
            };

            // Six columns by one row gives six slots, matching GridLength of 6; GridType tells the
            // grid which slot set it shows.
            AutoPotionsGrid = new ItemGridControl(layout, Scene)
            {
                GridType = GridType.AutoPotion,
                X = UseAutoPotionCheck.X,
                Y = autoPotionHelpLabel.Y + autoPotionHelpLabel.Height + 5,
                GridWidth = 6,
                GridHeight = 1,
                GridLength = 6
            };
            // The scroll bar is hidden because the grid shows all six slots at once.
            AutoPotionsGrid.ScrollBar.IsVisible = false;

            // Placed 5 pixels under the grid's bottom edge and drawn in the title's font colour.
            var autoPotionGridLabel = new DXLabelControl(layout)
            {
                X = AutoPotionsGrid.Area.Left,
                Y = AutoPotionsGrid.Area.Bottom + 5,
                Height = 25,
                TranslationKey = LanguageKey.AutoDropHelp,
                FontColour = Title.FontColour,
            };

            // Called last so the container's size includes every control added above it.
            layout.AutoSetSize(15);
        }

        /// <summary>
        /// Builds the buff tab: the on/off check, the in-town check, a help label and a 6 by 3 buff
        /// grid, laid out directly on the page without a centring container.
        /// </summary>
        private void CreateBuffsPage()
        {
            var allowBuffsLabel = new DXLabelControl(BuffsPage)
            {
                X = 100,
                Y = 10,
                XPivot = 1,
                Height = 30,
                TextYPercent = .5f,
                TextYPivot = .5f,
                TranslationKey = LanguageKey.UseAutoBuff
            };

            UseAutoBuffsCheck = new DXCheckControl(BuffsPage)
            {
                X = allowBuffsLabel.X + 10,
                Y = allowBuffsLabel.Y,
                Width = 100,
                Height = allowBuffsLabel.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                    YPivot = .5F,
                    YPercent = .5F,
                }
            };

            // The second row starts 5 pixels below the first: Y = 10 + 30 + 5 = 45.
            var useBuffsInTownLabel = new DXLabelControl(BuffsPage)
            {
                X = allowBuffsLabel.X,
                Y = allowBuffsLabel.Y + allowBuffsLabel.Height + 5,
                XPivot = 1,
                Height = allowBuffsLabel.Height,
                TextYPercent = .5f,
                TextYPivot = .5f,
                TranslationKey = LanguageKey.AutoBuffInTown
            };

            UseBuffsInTownCheck = new DXCheckControl(BuffsPage)
            {
                X = UseAutoBuffsCheck.X,
                Y = useBuffsInTownLabel.Y,
                Width = UseAutoBuffsCheck.Width,
                Height = UseAutoBuffsCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                    YPivot = .5F,
                    YPercent = .5F,
                }
            };

            var autoBuffsHelpLabel = new DXLabelControl(BuffsPage)
            {
                AutoHeight = true,
                X = allowBuffsLabel.X,
                XPivot = 1,
                TextYPercent = .5f,
                TextYPivot = .5f,
                Y = useBuffsInTownLabel.Y + useBuffsInTownLabel.Height + 5,
                TranslationKey = LanguageKey.AutoBuffHelp
            };

            // X is taken from UseAutoPotionCheck on the potion tab, so CreateAutoPotionPage must
            // already have run; six columns by three rows gives the 18 slots set in GridLength.
            AutoBuffsGrid = new ItemGridControl(BuffsPage, Scene)
            {
                GridType = GridType.AutoBuff,
                X = UseAutoPotionCheck.X,
                Y = autoBuffsHelpLabel.Y,
                GridWidth = 6,
                GridHeight = 3,
                GridLength = 18
            };
            // Hidden because all 18 slots are shown at once.
            AutoBuffsGrid.ScrollBar.IsVisible = false;

            var autoBuffsGridLabel = new DXLabelControl(BuffsPage)
            {
                X = AutoBuffsGrid.Area.Left,
                Y = AutoBuffsGrid.Area.Bottom + 5,
                Height = 25,
                TranslationKey = LanguageKey.AutoDropHelp,
                FontColour = Title.FontColour,
            };
        }

        /// <summary>
        /// Builds the town tab as two columns of label and check pairs: the return-to-town
        /// conditions on the left and the town services on the right.
        /// </summary>
        private void CreateTownPage()
        {
            // Header row across the top of the tab, in a larger font and a fixed colour; the first
            // left-column row starts at its bottom edge.
            var headerLabel = new DXLabelControl(TownPage)
            {
                X = 15,
                Y = 15,
                Height = 30,
                TranslationKey = LanguageKey.Reutrntotown,
                FontColour = Color.FromArgb(220, 220, 190),
                FontSize = 16F,
            };

            // XPivot of 1 puts the label's right edge at X = 180, so the left-column labels line
            // up on their right side; each following row starts at the previous label's bottom.
            var healthLabel = new DXLabelControl(TownPage)
            {
                X = 180,
                Y = headerLabel.Area.Bottom,
                XPivot = 1,
                Height = 30,
                TranslationKey = LanguageKey.AutoReturnHealth,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            // Sits 10 pixels right of the label's right edge and takes its row from the label's
            // top; the checks below reuse this X and size so they form one column.
            NoHealthReturnCheck = new DXCheckControl(TownPage)
            {
                X = healthLabel.Area.Right + 10,
                Y = healthLabel.Area.Top,
                Width = 100,
                Height = healthLabel.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var manaLabel = new DXLabelControl(TownPage)
            {
                X = healthLabel.X,
                Y = healthLabel.Area.Bottom,
                XPivot = 1,
                Height = healthLabel.Height,
                TranslationKey = LanguageKey.AutoReturnMana,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            NoManaReturnCheck = new DXCheckControl(TownPage)
            {
                X = NoHealthReturnCheck.X,
                Y = manaLabel.Area.Top,
                Width = NoHealthReturnCheck.Width,
                Height = NoHealthReturnCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var durabilityLabel = new DXLabelControl(TownPage)
            {
                X = healthLabel.X,
                Y = manaLabel.Area.Bottom,
                XPivot = 1,
                Height = healthLabel.Height,
                TranslationKey = LanguageKey.AutoReturnDurability,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            NoDurabilityReturnCheck = new DXCheckControl(TownPage)
            {
                X = NoManaReturnCheck.X,
                Y = durabilityLabel.Area.Top,
                Width = NoHealthReturnCheck.Width,
                Height = NoHealthReturnCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var amuletLabel = new DXLabelControl(TownPage)
            {
                X = healthLabel.X,
                Y = durabilityLabel.Area.Bottom,
                XPivot = 1,
                Height = healthLabel.Height,
                TranslationKey = LanguageKey.AutoReturnAmulet,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            NoAmuletReturnCheck = new DXCheckControl(TownPage)
            {
                X = NoDurabilityReturnCheck.X,
                Y = amuletLabel.Area.Top,
                Width = NoHealthReturnCheck.Width,
                Height = NoHealthReturnCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var poisonLabel = new DXLabelControl(TownPage)
            {
                X = healthLabel.X,
                Y = amuletLabel.Area.Bottom,
                XPivot = 1,
                Height = healthLabel.Height,
                TranslationKey = LanguageKey.AutoReturnPoison,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            NoPoisonReturnCheck = new DXCheckControl(TownPage)
            {
                X = NoAmuletReturnCheck.X,
                Y = poisonLabel.Area.Top,
                Width = NoHealthReturnCheck.Width,
                Height = NoHealthReturnCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var bagFullLabel = new DXLabelControl(TownPage)
            {
                X = healthLabel.X,
                Y = poisonLabel.Area.Bottom,
                XPivot = 1,
                Height = healthLabel.Height,
                TranslationKey = LanguageKey.AutoReturnBagFull,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            BagFullReturnCheck= new DXCheckControl(TownPage)
            {
                X = NoPoisonReturnCheck.X,
                Y = bagFullLabel.Area.Top,
                Width = NoHealthReturnCheck.Width,
                Height = NoHealthReturnCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            // The right column's labels end at X = 400 and start on the same row as the health
            // label, so both columns share row positions.
            var autoBuyTownLabel = new DXLabelControl(TownPage)
            {
                X = 400,
                Y = healthLabel.Y,
                XPivot = 1,
                Height = healthLabel.Height,
                TranslationKey = LanguageKey.AutoBuyTown,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            // Positioned from this label's right edge and the first left-column check's Y, so the
            // two columns stay level.
            AutoBuyTownCheck = new DXCheckControl(TownPage)
            {
                X = autoBuyTownLabel.Area.Right + 10,
                Y = NoHealthReturnCheck.Y,
                Width = NoHealthReturnCheck.Width,
                Height = NoHealthReturnCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoRepairTownLabel = new DXLabelControl(TownPage)
            {
                X = autoBuyTownLabel.X,
                Y = autoBuyTownLabel.Area.Bottom,
                XPivot = 1,
                Height = autoBuyTownLabel.Height,
                TranslationKey = LanguageKey.AutoRepairTown,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoRepairTownCheck = new DXCheckControl(TownPage)
            {
                X = AutoBuyTownCheck.X,
                Y = autoRepairTownLabel.Area.Top,
                Width = AutoBuyTownCheck.Width,
                Height = AutoBuyTownCheck.Height,
                CheckImage =
            {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoSellTownLabel = new DXLabelControl(TownPage)
            {
                X = autoBuyTownLabel.X,
                Y = autoRepairTownLabel.Area.Bottom,
                XPivot = 1,
                Height = autoBuyTownLabel.Height,
                TranslationKey = LanguageKey.AutoSellTown,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoSellTownCheck = new DXCheckControl(TownPage)
            {
                X = AutoRepairTownCheck.X,
                Y = autoSellTownLabel.Area.Top,
                Width = AutoBuyTownCheck.Width,
                Height = AutoBuyTownCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            // Uses a literal Text value instead of a TranslationKey like the rows above it.
            var autoStoreTownLabel = new DXLabelControl(TownPage)
            {
                X = autoBuyTownLabel.X,
                Y = autoSellTownLabel.Area.Bottom,
                XPivot = 1,
                Height = autoBuyTownLabel.Height,
                Text = "Auto Store in Town",
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoStoreTownCheck = new DXCheckControl(TownPage)
            {
                X = AutoSellTownCheck.X,
                Y = autoStoreTownLabel.Area.Top,
                Width = AutoBuyTownCheck.Width,
                Height = AutoBuyTownCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };
        }

        /// <summary>
        /// Builds the combat tab: four movement and death options in the left column and the
        /// auto-sell options in the right column, using the same two-column layout as the town tab.
        /// </summary>
        private void CreateGamePage()
        {
            var headerLabel = new DXLabelControl(GamePage)
            {
                X = 15,
                Y = 15,
                Height = 30,
                TranslationKey = LanguageKey.FlyingSpecial,
                FontColour = Color.FromArgb(220, 220, 190),
                FontSize = 16F,
            };

            // Row layout matches the town tab: right edge at X = 180 with 30-pixel rows stacked
            // from the header's bottom.
            var followLeaderLabel = new DXLabelControl(GamePage)
            {
                X = 180,
                Y = headerLabel.Area.Bottom,
                XPivot = 1,
                Height = 30,
                TranslationKey = LanguageKey.OneVSOne,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            FollowLeaderCheck = new DXCheckControl(GamePage)
            {
                X = followLeaderLabel.Area.Right + 10,
                Y = followLeaderLabel.Area.Top,
                Width = 100,
                Height = followLeaderLabel.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var kiteMonstersLabel = new DXLabelControl(GamePage)
            {
                X = followLeaderLabel.X,
                Y = followLeaderLabel.Area.Bottom,
                XPivot = 1,
                Height = followLeaderLabel.Height,
                TranslationKey = LanguageKey.OneVSOneKill,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            KiteMonstersCheck = new DXCheckControl(GamePage)
            {
                X = FollowLeaderCheck.X,
                Y = kiteMonstersLabel.Area.Top,
                Width = FollowLeaderCheck.Width,
                Height = FollowLeaderCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoTTEndLabel = new DXLabelControl(GamePage)
            {
                X = followLeaderLabel.X,
                Y = kiteMonstersLabel.Area.Bottom,
                XPivot = 1,
                Height = followLeaderLabel.Height,
                TranslationKey = LanguageKey.AutoTeleportouttttstart,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoTTEndCheck = new DXCheckControl(GamePage)
            {
                X = KiteMonstersCheck.X,
                Y = autoTTEndLabel.Area.Top,
                Width = FollowLeaderCheck.Width,
                Height = FollowLeaderCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var returnOnDeathLabel = new DXLabelControl(GamePage)
            {
                X = followLeaderLabel.X,
                Y = autoTTEndLabel.Area.Bottom,
                XPivot = 1,
                Height = followLeaderLabel.Height,
                TranslationKey = LanguageKey.ReturnDeath,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            ReturnOnDeathCheck = new DXCheckControl(GamePage)
            {
                X = AutoTTEndCheck.X,
                Y = returnOnDeathLabel.Area.Top,
                Width = FollowLeaderCheck.Width,
                Height = FollowLeaderCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            // ── Column 2: Auto Selling ──

            var autoSellingHeaderLabel = new DXLabelControl(GamePage)
            {
                X = 400,
                Y = followLeaderLabel.Y,
                XPivot = 1,
                Height = followLeaderLabel.Height,
                TranslationKey = LanguageKey.AutoSelling,
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            // Shares the first row with FollowLeaderCheck; the four collection checks and the
            // necklace check below copy its X and size.
            AutoSellAddedCheck = new DXCheckControl(GamePage)
            {
                X = autoSellingHeaderLabel.Area.Right + 10,
                Y = FollowLeaderCheck.Y,
                Width = FollowLeaderCheck.Width,
                Height = FollowLeaderCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            // The right-column labels from here on use literal Text instead of a TranslationKey.
            var autoSellCollection1Label = new DXLabelControl(GamePage)
            {
                X = autoSellingHeaderLabel.X,
                Y = autoSellingHeaderLabel.Area.Bottom,
                XPivot = 1,
                Height = autoSellingHeaderLabel.Height,
                Text = "Sell Collection Lv 1",
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoSellCollection1Check = new DXCheckControl(GamePage)
            {
                X = AutoSellAddedCheck.X,
                Y = autoSellCollection1Label.Area.Top,
                Width = AutoSellAddedCheck.Width,
                Height = AutoSellAddedCheck.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoSellCollection2Label = new DXLabelControl(GamePage)
            {
                X = autoSellingHeaderLabel.X,
                Y = autoSellCollection1Label.Area.Bottom,
                XPivot = 1,
                Height = autoSellingHeaderLabel.Height,
                Text = "Sell Collection Lv 2",
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoSellCollection2Check = new DXCheckControl(GamePage)
            {
                X = AutoSellCollection1Check.X,
                Y = autoSellCollection2Label.Area.Top,
                Width = AutoSellCollection1Check.Width,
                Height = AutoSellCollection1Check.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoSellCollection3Label = new DXLabelControl(GamePage)
            {
                X = autoSellingHeaderLabel.X,
                Y = autoSellCollection2Label.Area.Bottom,
                XPivot = 1,
                Height = autoSellingHeaderLabel.Height,
                Text = "Sell Collection Lv 3",
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoSellCollection3Check = new DXCheckControl(GamePage)
            {
                X = AutoSellCollection2Check.X,
                Y = autoSellCollection3Label.Area.Top,
                Width = AutoSellCollection2Check.Width,
                Height = AutoSellCollection2Check.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoSellCollection4Label = new DXLabelControl(GamePage)
            {
                X = autoSellingHeaderLabel.X,
                Y = autoSellCollection3Label.Area.Bottom,
                XPivot = 1,
                Height = autoSellingHeaderLabel.Height,
                Text = "Sell Collection Lv 4",
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoSellCollection4Check = new DXCheckControl(GamePage)
            {
                X = AutoSellCollection3Check.X,
                Y = autoSellCollection4Label.Area.Top,
                Width = AutoSellCollection3Check.Width,
                Height = AutoSellCollection3Check.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };

            var autoSellLuck1NecklaceLabel = new DXLabelControl(GamePage)
            {
                X = autoSellingHeaderLabel.X,
                Y = autoSellCollection4Label.Area.Bottom,
                XPivot = 1,
                Height = autoSellingHeaderLabel.Height,
                Text = "Sell Luck 1 Necklace",
                TextYPivot = .5f,
                TextYPercent = .5f,
            };

            AutoSellLuck1NecklaceCheck = new DXCheckControl(GamePage)
            {
                X = AutoSellCollection4Check.X,
                Y = autoSellLuck1NecklaceLabel.Area.Top,
                Width = AutoSellCollection4Check.Width,
                Height = AutoSellCollection4Check.Height,
                CheckImage =
                {
                    XPivot = 0,
                    XPercent = 0,
                }
            };
        }

        /// <summary>
        /// Hiding stops Process from checking, so any edits made since the last check are flushed
        /// here instead.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            // Runs after base.Hide; SaveSettings does not look at visibility, so the check still
            // happens.
            SaveSettings();
            // Resets the delay so a fast reopen does not trigger an immediate second check.
            SaveTime = Manager.GameTime.AddSeconds(1);
        }

        /// <summary>
        /// Sends only when at least one control differs from its stored property. For example,
        /// ticking AutoRepairTownCheck makes its comparison false, the set is sent, and the
        /// properties are refreshed so the next call returns early.
        /// </summary>
        private void SaveSettings()
        {
            // Every option is compared with the same int cast used when the properties are filled.
            // Changes to Scene.AutoTown.AutoBuyItems alone do not trigger a send, since they are
            // not part of this comparison.
            if (UseAutoPotionCheck.Checked == UseAutoPotion &&
                (int)HealthPotionBar.Value == HealthPotionTrigger &&
                (int)ManaPotionBar.Value == ManaPotionTrigger &&
                UseAutoBuffsCheck.Checked == UseAutoBuffs &&
                UseBuffsInTownCheck.Checked == UseBuffsInTown &&
                NoHealthReturnCheck.Checked == NoHealthReturn &&
                NoManaReturnCheck.Checked == NoManaReturn &&
                NoDurabilityReturnCheck.Checked == NoDurabilityReturn &&
                NoAmuletReturnCheck.Checked == NoAmuletReturn &&
                NoPoisonReturnCheck.Checked == NoPoisonReturn &&
                BagFullReturnCheck.Checked == BagFullReturn &&
                AutoBuyTownCheck.Checked == AutoBuyTown &&
                AutoRepairTownCheck.Checked == AutoRepairTown &&
                AutoSellTownCheck.Checked == AutoSellTown &&
                AutoStoreTownCheck.Checked == AutoStoreTown &&
                FollowLeaderCheck.Checked == FollowLeader &&
                KiteMonstersCheck.Checked == KiteMonsters &&
                AutoTTEndCheck.Checked == AutoTTEnd &&
                ReturnOnDeathCheck.Checked == ReturnOnDeath &&
                AutoSellAddedCheck.Checked == AutoSellAdded &&
                AutoSellCollection1Check.Checked == AutoSellCollection1 &&
                AutoSellCollection2Check.Checked == AutoSellCollection2 &&
                AutoSellCollection3Check.Checked == AutoSellCollection3 &&
                AutoSellCollection4Check.Checked == AutoSellCollection4 &&
                AutoSellLuck1NecklaceCheck.Checked == AutoSellLuck1Necklace)
            {
                return;
            }

            // Reached when any single option differs; the full set is sent, not just the changed
            // values.
            SendSettings();
        }

        /// <summary>
        /// Builds a complete PlayerAutoSettings from the current controls plus the scene's buy list
        /// and queues it for sending.
        /// </summary>
        private void SendSettings()
        {
            // Must come before the copy, because CopyFromTo reads the properties, not the
            // controls; skipping it would send the stale values.
            SyncPropertiesFromUi();

            var p = new PlayerAutoSettings();

            // Copies every IPlayerAutoSettings value from this window into the new packet object.
            IPlayerAutoSettings.CopyFromTo(this, p);
            // The buy list is taken from the scene's AutoTown object, not from this window, and is
            // attached separately after the copy.
            p.AutoBuyItems = Scene.AutoTown.AutoBuyItems;

            // Scene.Envir.Enqueue queues the packet rather than writing it out inline here.
            Scene.Envir.Enqueue(p);
        }

        /// <summary>
        /// Fills the stored properties from received settings and then the controls, so afterwards
        /// both copies match and SaveSettings finds nothing to send.
        /// </summary>
        public void LoadSettings(PlayerAutoSettings settings)
        {
            IPlayerAutoSettings.CopyFromTo(settings, this);
            // Without this call the controls would keep their old state and the next check would
            // see differences and send them back, overwriting the loaded values.
            UpdateDisplay();
        }

        /// <summary>
        /// Pushes every stored property into its control, the reverse of SyncPropertiesFromUi; it
        /// reads the properties only, so it shows whatever was last loaded or synced.
        /// </summary>
        public void UpdateDisplay()
        {
            UseAutoPotionCheck.Checked = UseAutoPotion;
            // Setting the bar's Value here goes through the same PropertyChanged handlers as a
            // drag, so the text above each bar can update to match the loaded threshold.
            HealthPotionBar.Value = HealthPotionTrigger;
            ManaPotionBar.Value = ManaPotionTrigger;

            UseAutoBuffsCheck.Checked = UseAutoBuffs;
            UseBuffsInTownCheck.Checked = UseBuffsInTown;

            NoHealthReturnCheck.Checked = NoHealthReturn;
            NoManaReturnCheck.Checked = NoManaReturn;
            NoDurabilityReturnCheck.Checked = NoDurabilityReturn;
            NoAmuletReturnCheck.Checked = NoAmuletReturn;
            NoPoisonReturnCheck.Checked = NoPoisonReturn;
            BagFullReturnCheck.Checked = BagFullReturn;

            AutoBuyTownCheck.Checked = AutoBuyTown;
            AutoRepairTownCheck.Checked = AutoRepairTown;
            AutoSellTownCheck.Checked = AutoSellTown;
            AutoStoreTownCheck.Checked = AutoStoreTown;

            FollowLeaderCheck.Checked = FollowLeader;
            KiteMonstersCheck.Checked = KiteMonsters;
            AutoTTEndCheck.Checked = AutoTTEnd;
            ReturnOnDeathCheck.Checked = ReturnOnDeath;

            AutoSellAddedCheck.Checked = AutoSellAdded;
            AutoSellCollection1Check.Checked = AutoSellCollection1;
            AutoSellCollection2Check.Checked = AutoSellCollection2;
            AutoSellCollection3Check.Checked = AutoSellCollection3;
            AutoSellCollection4Check.Checked = AutoSellCollection4;
            AutoSellLuck1NecklaceCheck.Checked = AutoSellLuck1Necklace;
        }
    }
}
