/*
 * Builds the bottom-centred HUD panel for the game scene and keeps it updated: health and mana
 * bars, experience and inventory-space bars, level, name and gold labels, attack and pet mode
 * labels, a server clock, and buttons that toggle the scene's windows. The constructor creates and
 * places every child control, then calls SetLayout to format the health and mana labels. Process
 * refreshes the clock on every frame. UpdateDisplay and SetLayout change only what they set when
 * they are called; Process does not call them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;
using SlimDX;
using SlimDX.Direct3D9;

namespace Game.Scenes.Game
{
    public class MainUI : DXImageControl
    {
        #region Properties

        public GameScene Scene { get; }

        public DXLabelControl LevelLabel { get; set; }
        public DXLabelControl NameLabel { get; set; }


        public DXLabelControl GoldLabel { get; set; }

        public DXLabelControl AttackModeLabel { get; set; }
        public DXLabelControl PetModeLabel { get; set; }

        public DXCroppedImageControl HealthBar { get; set; }
        public DXCroppedImageControl ManaBar { get; set; }
        public DXCroppedImageControl InventorySpaceBar { get; set; }
        public DXCroppedImageControl ExperienceBar { get; set; }

        public DXButtonControl CharacterButton { get; set; }

        public DXButtonControl InventoryButton { get; set; }

        public DXButtonControl MagicsButton { get; set; }

        public DXButtonControl QuestButton { get; set; }

        public DXButtonControl SettingsButton { get; set; }

        public DXButtonControl MenuButton { get; set; }

        public DXButtonControl GameStoreButton { get; set; }


        public DXImageControl QuestAlert { get; set; }

        public DXImageControl MenuAlert { get; set; }

        public DXImageControl GameStoreAlert { get; set; }


        public DXLabelControl ServerTimeLabel { get; set; }

        #endregion

        public MainUI(GameScene scene) : base(scene)
        {
            Scene = scene;

            // Child bars and buttons use Index values from 51 upward, above this panel's 50.
            Index = 50;

            // These four values anchor the panel's bottom-centre to the scene's bottom-centre,
            // whatever the scene size.
            XPercent = 0.5F;
            XPivot = 0.5F;
            YPivot = 1F;
            YPercent = 1F;

            // Scales the panel from a 1024x768 base, so a 1280x960 scene gives 1.25 on both axes.
            // Child coordinates below are in that base space.
            Scale = new SizeF(Scene.Width / 1024F, Scene.Height / 768F);

            CanSort = false;

            HealthBar = new DXCroppedImageControl(this, Orientation.Vertical)
            {
                X = 9,
                Y = 30,
                Index = 51
            };

            ManaBar = new DXCroppedImageControl(this, Orientation.Vertical)
            {
                X = 51,
                Y = 30,
                Index = 52
            };

            ExperienceBar = new DXCroppedImageControl(this, Orientation.Horizontal)
            {
                X = 11,
                Y = 141,
                Index = 53,
                Label =
                {
                    Y = -10,
                },

                Format = "{2:p2}",
            };

            InventorySpaceBar = new DXCroppedImageControl(this, Orientation.Horizontal)
            {
                X = 918,
                Y = 103,
                Index = 54,
                Label =
                {
                    Y = 1,
                },

                Format = "{3:n0}",
                MaxValue = Scene.InventoryWindow.Grid.GridLength,
            };

            LevelLabel = new DXLabelControl(this)
            {
                X = 14,
                Y = 117,
                XPivot = 0.5F,
                YPivot = 0.5F,
                OutlineColour = Color.Black,
                Text = "-",
            };


            NameLabel = new DXLabelControl(this);
            // Copies the level label's styling. The position is set afterwards so that these
            // values are the ones kept.
            NameLabel.CopyFrom(LevelLabel);
            NameLabel.X = 53;
            NameLabel.Y = 132;

            CharacterButton = new DXButtonControl(this)
            {
                X = 905,
                Y = 76,
                Index = 60,
                TranslationKey = LanguageKey.GameInterfaceCharacterButtonHint,
            };
            // Each handler reads the scene window only when clicked, so the window must exist by
            // the time of the click, not at construction.
            CharacterButton.MouseClick += (o, e) => Scene.CharacterWindow.Toggle();

            InventoryButton = new DXButtonControl(this)
            {
                X = 928,
                Y = 76,
                Index = 61,
                TranslationKey = LanguageKey.GameInterfaceInventoryButtonHint,
            };
            InventoryButton.MouseClick += (o, e) => Scene.InventoryWindow.Toggle();

            MagicsButton = new DXButtonControl(this)
            {
                X = 951,
                Y = 76,
                Index = 62,
                TranslationKey = LanguageKey.GameInterfaceMagicButtonHint,
            };
            MagicsButton.MouseClick += (o, e) => Scene.MagicWindow.Toggle();

            QuestButton = new DXButtonControl(this)
            {
                X = 974,
                Y = 76,
                Index = 63,
                TranslationKey = LanguageKey.GameInterfaceQuestButtonHint,
            };
            QuestButton.MouseClick += (o, e) => Scene.QuestWindow.Toggle();

            SettingsButton = new DXButtonControl(this)
            {
                X = 997,
                Y = 76,
                Index = 64,
                TranslationKey = LanguageKey.GameInterfaceSettingButtonHint,
            };
            SettingsButton.MouseClick += (o, e) => Scene.SettingsWindow.Toggle();

            MenuButton = new DXButtonControl(this)
            {
                X = 969,
                Y = 35,
                Index = 65,
                TranslationKey = LanguageKey.GameInterfaceF12ButtonHint,
            };
            MenuButton.MouseClick += (o, e) => Scene.MenuWindow.Toggle();

            GameStoreButton = new DXButtonControl(this)
            {
                X = 921,
                Y = 35,
                Index = 66,
                TranslationKey = LanguageKey.GameInterfaceGameStoreButtonHint,
            };
            GameStoreButton.MouseClick += (o, e) => Scene.GameStoreWindow.Toggle();

            GoldLabel = new DXLabelControl(this)
            {
                X = 920,
                Y = 127,
                YPivot = 0.5F,
                Width = 90,
                Text = "0",
            };

            AttackModeLabel = new DXLabelControl(this)
            {
                X = 200,
                Y = 133,
                YPivot = 0.5F,
                FontColour = Color.Yellow,
                TranslationKey = LanguageKey.AttackModeIcon,
            };

            PetModeLabel = new DXLabelControl(this)
            {
                X = 750,
                Y = 133,
                YPivot = 0.5F,
                FontColour = Color.Yellow,
                TranslationKey = LanguageKey.PetModeIcon,
            };

            // Parented to the quest button and pinned to its right edge. It starts hidden and not
            // interactable.
            QuestAlert = new DXImageControl(QuestButton)
            {
                XPercent = 1F,
                XPivot = 1F,
                Index = 73,
                IsVisible = false,
                IsInteractable = false,
            };

            MenuAlert = new DXImageControl(MenuButton);
            // The other two alerts copy the quest alert's settings but stay parented to their own
            // buttons.
            MenuAlert.CopyFrom(QuestAlert);

            GameStoreAlert = new DXImageControl(GameStoreButton);
            GameStoreAlert.CopyFrom(QuestAlert);

            ServerTimeLabel = new DXLabelControl(this)
            {
                X = 110,
                Y = 133,
                YPivot = 0.5F,
                Text = "[00:00:00]",
                FontColour = Color.Yellow,
            };


            // Moves the label from the bar to this panel so it can be placed freely in panel
            // coordinates, centred on its X. SetLayout, called at the end of the constructor,
            // replaces X and YPivot.
            HealthBar.Label.Parent = this;
            HealthBar.Label.XPercent = 0;
            HealthBar.Label.XPivot = 0.5F;
            HealthBar.Label.YPercent = 0;
            HealthBar.Label.X = HealthBar.Area.Y + HealthBar.Area.Width / 2F;
            // Puts the label's Y at the bar's vertical midpoint, taken from the bar's Area.
            HealthBar.Label.Y = HealthBar.Area.Y + HealthBar.Area.Height / 2F;
            HealthBar.Label.FontSize = 11;
            HealthBar.Label.Outline = true;


            ManaBar.Label.Parent = this;
            ManaBar.Label.XPercent = 0;
            ManaBar.Label.XPivot = 0.5F;
            ManaBar.Label.YPercent = 0;
            ManaBar.Label.X = ManaBar.Area.Y + ManaBar.Area.Width / 2F;
            ManaBar.Label.Y = ManaBar.Area.Y + ManaBar.Area.Height / 2F;
            ManaBar.Label.FontSize = 11;
            ManaBar.Label.Outline = true;
            // Applies the health display setting once; call it again after that setting changes.
            SetLayout();
        }

        public override void Process()
        {
            base.Process();

            // In the verbatim string, the backslashes escape the colons in the TimeSpan format, so
            // 14:05:09 shows as "[14:05:09]".
            ServerTimeLabel.Text = $@"[{Scene.Envir.ServerTime.TimeOfDay:hh\:mm\:ss}]";
        }

        public void UpdateDisplay()
        {
            // Lights the menu alert if any of the mail, collection or achievement icons in the
            // menu window is visible.
            MenuAlert.IsVisible = Scene.MenuWindow.MailAlertIcon.IsVisible || Scene.MenuWindow.CollectionAlertIcon.IsVisible || Scene.MenuWindow.AchivementAlertIcon.IsVisible;

            // Passes each mode's enum description as the translation parameter, so the label text
            // changes only when this method runs.
            AttackModeLabel.TranslationParameters = new object[] { Scene.AttackMode.GetEnumDescription() };
            PetModeLabel.TranslationParameters = new object[] { Scene.PetMode.GetEnumDescription() };
        }

        public void SetLayout()
        {
            // If the setting is on, uses one-line "HP: 1,234/5,678" text from the first two format
            // arguments. Otherwise it uses a three-line stack centred on each bar.
            if (Scene.Envir.Settings.HealthDisplayMode)
            {
                HealthBar.Format = "HP: {0:n0}/{1:n0}";
                // Puts the health label's centre at the bar's right edge. With YPivot 1 its bottom
                // sits on the bar midpoint, so the text stands just above that line.
                HealthBar.Label.X = HealthBar.Area.X + HealthBar.Area.Width;
                HealthBar.Label.YPivot = 1;

                ManaBar.Format = "MP: {0:n0}/{1:n0}";
                // Puts the mana label's centre at the mana bar's left edge. With YPivot 0 its top
                // sits on the midpoint, so it reads just below the health text.
                ManaBar.Label.X = ManaBar.Area.X;
                ManaBar.Label.YPivot = 0;
            }
            else
            {
                // Gives "1,234", a "---" line and "5,678" on separate lines, centred both ways on
                // the bar.
                HealthBar.Format = "{0:n0}\n---\n{1:n0}";
                HealthBar.Label.X = HealthBar.Area.X + HealthBar.Area.Width / 2F;
                HealthBar.Label.YPivot = 0.5F;

                ManaBar.Format = "{0:n0}\n---\n{1:n0}";
                ManaBar.Label.X = ManaBar.Area.X + ManaBar.Area.Width / 2F;
                ManaBar.Label.YPivot = 0.5F;
            }
        }
    }
}
