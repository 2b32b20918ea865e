/*
 * A modal settings dialog that edits the values held in Envir.Settings through labelled controls
 * on Graphics, Sound, Game and Network tab pages. The constructor builds the window, the four
 * pages and the Save and Cancel buttons, then calls LoadSettings to copy the stored values into
 * the controls. The controls are not bound live: edits stay in the controls until Save runs
 * SaveSettings, and Cancel runs LoadSettings again to throw them away. SaveSettings writes every
 * value back and then applies side effects. It stops or re-volumes sounds, resets the graphics
 * device, re-lays out a running GameScene, and reloads the language and queues a LanguageSelected
 * message.
 */
using DXLibrary.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Game.Envir;
using Game.Enums;
using DXLibrary.Envir;
using Shared;
using Shared.Enums;

namespace Game.Scenes
{
    public class SettingsWindow : DXWindowControl
    {
        /// <summary>
        /// Shared environment passed in by the caller. Every read and write of settings, sounds,
        /// language and the current scene goes through it.
        /// </summary>
        public GEnvir Envir { get; }

        #region Properties

        /// <summary>
        /// Created in the constructor with the same scene, and opened from KeyBindButton on the
        /// Game page.
        /// </summary>
        public KeyBindWindow KeyBindWindow { get; set; }

        public DXTabControl TabControl { get; set; }

        public DXTabPageControl GraphicsPage { get; set; }
        public DXTabPageControl SoundPage { get; set; }
        public DXTabPageControl GamePage { get; set; }
        /// <summary>
        /// Its tab button is hidden in the constructor, so this page is built and loaded but cannot
        /// be reached from the tab strip.
        /// </summary>
        public DXTabPageControl NetworkPage { get; set; }

        /// <summary>
        /// Items are Size values. SaveSettings compares Width and Height separately against
        /// ScreenWidth and ScreenHeight to decide whether the graphics device must be reset.
        /// </summary>
        public DXComboBoxControl<Size> ResolutionComboBox { get; set; }
        public DXComboBoxControl<ScreenMode> ScreenModeComboBox { get; set; }
        public DXComboBoxControl<string> LanguageComboBox { get; set; }
        public DXCheckControl ResizableCheck { get; set; }
        public DXCheckControl VSyncCheck { get; set; }
        public DXCheckControl DebugLabelCheck { get; set; }
        public DXCheckControl ClipMouseCheck { get; set; }

        /// <summary>
        /// SaveSettings only touches GlobalMute when this box differs from the stored value, so
        /// unchanged saves do not stop sounds.
        /// </summary>
        public DXCheckControl GlobalMutelCheck { get; set; }
        public DXCheckControl BackgroundSoundCheck { get; set; }
        /// <summary>
        /// The three volume bars run from 0 to 100. Their Value is cast to int when compared with
        /// and written to the stored volumes.
        /// </summary>
        public DXScrollBarControl SystemVolumeBar { get; set; }
        public DXScrollBarControl MusicVolumeBar { get; set; }
        public DXScrollBarControl GameVolumeBar { get; set; }

        public DXCheckControl UseConfigCheck { get; set; }
        public DXTextBoxControl IPAddressTextBox { get; set; }
        /// <summary>
        /// Holds the port as text. SaveSettings parses it with the current culture and keeps the
        /// old port when parsing fails.
        /// </summary>
        public DXTextBoxControl PortTextBox { get; set; }

        public DXCheckControl DrawEffectsCheck { get; set; }
        public DXCheckControl HealthBarsCheck { get; set; }
        public DXCheckControl PlayerNamesCheck { get; set; }
        public DXCheckControl MonsterNamesCheck { get; set; }
        public DXCheckControl NPCNamesCheck { get; set; }
        public DXCheckControl DamageNumbersCheck { get; set; }

        public DXCheckControl ForcedPerspectiveCheck { get; set; }
        
        public DXCheckControl ShiftOneOpenChatCheck { get; set; }
        public DXCheckControl HealthDisplayModeCheck { get; set;}
        public DXCheckControl TargetDeadMonstersCheck { get; set; }
        public DXCheckControl DrawItemNamesCheck { get; set; }
        public DXCheckControl ShowDurabilityPanelCheck { get; set; }
        public DXCheckControl ShowGoldExperienceChatCheck { get; set; }

        public DXButtonControl KeyBindButton { get; set; }

        public DXButtonControl SaveButton { get; set; }
        public DXButtonControl CancelButton { get; set; }

        #endregion

        /// <summary>
        /// The order inside matters. The tab pages must exist before the Create*Page methods place
        /// controls on them, and LoadSettings must run last because it dereferences every control
        /// property.
        /// </summary>
        public SettingsWindow(DXSceneControl scene, GEnvir envir) : base(scene)
        {
            Envir = envir;

            // Built up front so the KeyBinds button handler can simply call Show on it.
            KeyBindWindow = new KeyBindWindow(scene, Envir);

            Title.TranslationKey = LanguageKey.Settings;
            Footer.IsVisible = false;
            // The window starts hidden; it is shown elsewhere.
            IsVisible = false;

            // Created before the buttons because SaveButton.Y is taken from
            // TabControl.Area.Bottom, placing the buttons 10 pixels below the 300-pixel-high tab
            // area.
            TabControl = new DXTabControl(ClientArea)
            {
                X = 10,
                Width = 400,
                Y = 10,
                Height = 300,
            };

            GraphicsPage = new DXTabPageControl(TabControl) {ButtonTranslationKey = LanguageKey.Graphics};
            SoundPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Sound };
            GamePage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Game };
            // Hiding TabButton leaves NetworkPage without a visible tab, while its controls are
            // still loaded and saved.
            NetworkPage = new DXTabPageControl(TabControl) { ButtonTranslationKey = LanguageKey.Network, TabButton = { IsVisible = false } };

            // XPercent = 1 anchors the button to the right edge of the client area, and the
            // negative X moves it back inward.
            SaveButton = new DXButtonControl(ClientArea)
            {
                X = -20,
                Width = 100,
                XPercent = 1,
                XPivot = 2,
                Y = TabControl.Area.Bottom + 10,
                LabelTranslationKey = LanguageKey.Save
            };
            // Settings are written before the window hides, so any device reset or relayout
            // happens while closing.
            SaveButton.MouseClick += (o, e) => { SaveSettings(); Hide(); };

            CancelButton = new DXButtonControl(ClientArea);
            // CopyFrom brings over Save's Y, Width and anchoring. Only X, XPivot and the label are
            // overridden, which puts Cancel beside Save on the same row.
            CancelButton.CopyFrom(SaveButton);
            CancelButton.X = -10;
            CancelButton.XPivot = 1;
            CancelButton.LabelTranslationKey = LanguageKey.Cancel;
            // Re-reading Envir.Settings into the controls discards any unsaved edits, so reopening
            // the window shows the stored values again.
            CancelButton.MouseClick += (o, e) => { LoadSettings(); Hide(); };

            // Each of these methods assigns the control properties LoadSettings reads. Calling
            // LoadSettings before them would throw on null controls.
            CreateGraphicsPage();
            CreateSoundPage();
            CreateGamePage();
            CreateNetworkPage();

            AutoSetClientWidth(10);
            AutoSetClientHeight(10);

            // First sync of the controls from Envir.Settings; the window opens showing the current
            // values.
            LoadSettings();
        }


        #region Methods

        /// <summary>
        /// Each row has a label anchored at X = 140 with XPivot 1 and a control starting at X =
        /// 145. Every label copies the one above and adds its height plus 10, so rows sit 35 pixels
        /// apart. The rows fall at Y = 15 (resolution), 50 (screen mode), 85 (language), 120
        /// (resizable), 155 (VSync), 190 (debug label) and 225 (clip mouse).
        /// </summary>
        private void CreateGraphicsPage()
        {
            DXLabelControl resolutionLabel = new DXLabelControl(GraphicsPage)
            {
                X = 140,
                XPivot = 1,
                Y = 15,
                Height = 25,
                TranslationKey = LanguageKey.Resolution,
                TextYPercent = 0.5f,
                TextYPivot = 0.5f
            };

            ResolutionComboBox = new DXComboBoxControl<Size>(GraphicsPage)
            {
                X = resolutionLabel.X + 5,
                Width = 200,
                Y = resolutionLabel.Y,
                Height = resolutionLabel.Height
            };
            // LoadSettings selects an item by building a new Size from the stored width and
            // height. Selection therefore relies on Size value equality with an entry in this
            // list.
            ResolutionComboBox.List.AddItems(Globals.Resolutions);


            DXLabelControl screenModeLabel = new DXLabelControl(GraphicsPage);
            screenModeLabel.CopyFrom(resolutionLabel);
            // CopyFrom copies resolutionLabel's Y, so += moves the label down one row rather than
            // setting an absolute position.
            screenModeLabel.Y += resolutionLabel.Height + 10;
            screenModeLabel.TranslationKey = LanguageKey.ScreenMode;

            ScreenModeComboBox = new DXComboBoxControl<ScreenMode>(GraphicsPage)
            {
                X = resolutionLabel.X + 5,
                Width = 200,
                Y = screenModeLabel.Y,
                Height = resolutionLabel.Height
            };
            ScreenModeComboBox.List.AddItems(Enum.GetValues<ScreenMode>());
            // Windowed_Decorated is dropped from the choices, so the user cannot pick it here.
            ScreenModeComboBox.List.RemoveItem(ScreenMode.Windowed_Decorated);

            DXLabelControl languageLabel = new DXLabelControl(GraphicsPage);
            languageLabel.CopyFrom(screenModeLabel);
            languageLabel.Y += screenModeLabel.Height + 10;
            languageLabel.TranslationKey = LanguageKey.Language;

            LanguageComboBox = new DXComboBoxControl<string>(GraphicsPage)
            {
                X = resolutionLabel.X + 5,
                Width = 200,
                Y = languageLabel.Y,
                Height = resolutionLabel.Height
            };
            // If nothing is selected when saving, SaveSettings falls back to the first entry of
            // Globals.Languages.
            LanguageComboBox.List.AddItems(Globals.Languages);

            DXLabelControl resizableLabel = new DXLabelControl(GraphicsPage);
            resizableLabel.CopyFrom(languageLabel);
            resizableLabel.Y += languageLabel.Height + 10;
            resizableLabel.TranslationKey = LanguageKey.Resizable;

            ResizableCheck = new DXCheckControl(GraphicsPage)
            {
                X = resolutionLabel.X + 5,
                Width = ResolutionComboBox.Width,
                Y = resizableLabel.Y,
                Height = resizableLabel.Height,
            };
            // Sets the check box image to XPercent 0 and XPivot 0 inside the 200-pixel-wide
            // control, so the box lines up at the start of the control column rather than
            // elsewhere in its width.
            ResizableCheck.CheckImage.XPercent = 0;
            ResizableCheck.CheckImage.XPivot = 0;

            DXLabelControl vSyncLabel = new DXLabelControl(GraphicsPage);
            vSyncLabel.CopyFrom(resizableLabel);
            vSyncLabel.Y += resizableLabel.Height + 10;
            vSyncLabel.TranslationKey = LanguageKey.VSync;

            VSyncCheck = new DXCheckControl(GraphicsPage)
            {
                X = resolutionLabel.X + 5,
                Width = ResolutionComboBox.Width,
                Y = vSyncLabel.Y,
                Height = vSyncLabel.Height,
            };
            VSyncCheck.CheckImage.XPercent = 0;
            VSyncCheck.CheckImage.XPivot = 0;

            DXLabelControl debugLabel = new DXLabelControl(GraphicsPage);
            debugLabel.CopyFrom(vSyncLabel);
            debugLabel.Y += vSyncLabel.Height + 10;
            debugLabel.TranslationKey = LanguageKey.DebugLabel;

            // Takes its layout from VSyncCheck, so only Y has to be moved to the debug label's
            // row.
            DebugLabelCheck = new DXCheckControl(GraphicsPage);
            DebugLabelCheck.CopyFrom(VSyncCheck);
            DebugLabelCheck.Y = debugLabel.Y;

            DXLabelControl clipMouseLabel = new DXLabelControl(GraphicsPage);
            clipMouseLabel.CopyFrom(debugLabel);
            clipMouseLabel.Y += debugLabel.Height + 10;
            clipMouseLabel.TranslationKey = LanguageKey.ClipMouse;

            ClipMouseCheck = new DXCheckControl(GraphicsPage);
            ClipMouseCheck.CopyFrom(DebugLabelCheck);
            ClipMouseCheck.Y = clipMouseLabel.Y;
        }

        /// <summary>
        /// Two columns of check boxes. The left column uses labels at X = 140 with rows at Y = 15,
        /// 50, 85, 120, 155, 190 and 225 for effects, health bars, player, monster, NPC and item
        /// names, and damage numbers. The right column restarts at Y = 15 with labels at X = 340
        /// and controls at X = 345. It holds forced perspective, Shift open chat, health display
        /// mode, dead-monster targeting, the durability panel and gold/experience chat. All check
        /// boxes are 60 pixels wide.
        /// </summary>
        private void CreateGamePage()
        {
            DXLabelControl DrawEffectsLabel = new DXLabelControl(GamePage)
            {
                X = 140,
                XPivot = 1,
                Y = 15,
                Height = 25,
                TranslationKey = LanguageKey.DrawEffects,
                TextYPercent = 0.5f,
                TextYPivot = 0.5f
            };

            // Width 60 is narrower than the other pages' 200 so the left-column controls end
            // before the right column's labels at X = 340.
            DrawEffectsCheck = new DXCheckControl(GamePage)
            {
                X = DrawEffectsLabel.X + 5,
                Width = 60,
                Y = DrawEffectsLabel.Y,
                Height = DrawEffectsLabel.Height
            };
            DrawEffectsCheck.CheckImage.XPercent = 0;
            DrawEffectsCheck.CheckImage.XPivot = 0;


            DXLabelControl DrawHealthBarsLabel = new DXLabelControl(GamePage);
            DrawHealthBarsLabel.CopyFrom(DrawEffectsLabel);
            // Each label copies the previous one and adds one row height plus 10, so the Y
            // positions accumulate down the column.
            DrawHealthBarsLabel.Y += DrawEffectsLabel.Height + 10;
            DrawHealthBarsLabel.TranslationKey = LanguageKey.DrawHealthBars;

            HealthBarsCheck = new DXCheckControl(GamePage);
            HealthBarsCheck.CopyFrom(DrawEffectsCheck);
            HealthBarsCheck.Y = DrawHealthBarsLabel.Y;


            DXLabelControl DrawPlayerNameLabel = new DXLabelControl(GamePage);
            DrawPlayerNameLabel.CopyFrom(DrawHealthBarsLabel);
            DrawPlayerNameLabel.Y += DrawHealthBarsLabel.Height + 10;
            DrawPlayerNameLabel.TranslationKey = LanguageKey.DrawPlayerNames;

            PlayerNamesCheck = new DXCheckControl(GamePage);
            PlayerNamesCheck.CopyFrom(HealthBarsCheck);
            PlayerNamesCheck.Y = DrawPlayerNameLabel.Y;


            DXLabelControl DrawMonsterNameLabel = new DXLabelControl(GamePage);
            DrawMonsterNameLabel.CopyFrom(DrawPlayerNameLabel);
            DrawMonsterNameLabel.Y += DrawPlayerNameLabel.Height + 10;
            DrawMonsterNameLabel.TranslationKey = LanguageKey.DrawMonsterNames;

            MonsterNamesCheck = new DXCheckControl(GamePage);
            MonsterNamesCheck.CopyFrom(PlayerNamesCheck);
            MonsterNamesCheck.Y = DrawMonsterNameLabel.Y;


            DXLabelControl DrawNPCNameLabel = new DXLabelControl(GamePage);
            DrawNPCNameLabel.CopyFrom(DrawMonsterNameLabel);
            DrawNPCNameLabel.Y += DrawMonsterNameLabel.Height + 10;
            DrawNPCNameLabel.TranslationKey = LanguageKey.DrawNPCNames;

            NPCNamesCheck = new DXCheckControl(GamePage);
            NPCNamesCheck.CopyFrom(MonsterNamesCheck);
            NPCNamesCheck.Y = DrawNPCNameLabel.Y;


            DXLabelControl DrawItemNameLabel = new DXLabelControl(GamePage);
            DrawItemNameLabel.CopyFrom(DrawNPCNameLabel);
            DrawItemNameLabel.Y += DrawNPCNameLabel.Height + 10;
            DrawItemNameLabel.TranslationKey = LanguageKey.DrawItemNames;

            DrawItemNamesCheck = new DXCheckControl(GamePage);
            DrawItemNamesCheck.CopyFrom(NPCNamesCheck);
            DrawItemNamesCheck.Y = DrawItemNameLabel.Y;


            DXLabelControl DrawDamageNumberLabel = new DXLabelControl(GamePage);
            DrawDamageNumberLabel.CopyFrom(DrawItemNameLabel);
            DrawDamageNumberLabel.Y += DrawItemNameLabel.Height + 10;
            DrawDamageNumberLabel.TranslationKey = LanguageKey.DrawDamageNumbers;
            
            DamageNumbersCheck = new DXCheckControl(GamePage);
            // Copied from MonsterNamesCheck rather than the check directly above. All left-column
            // checks share the same X and size, so only the Y set next places it.
            DamageNumbersCheck.CopyFrom(MonsterNamesCheck);
            DamageNumbersCheck.Y = DrawDamageNumberLabel.Y;


            DXLabelControl ForcedPerspectiveLabel = new DXLabelControl(GamePage);
            // Copies the first left-column label to inherit its height and text alignment. Y is
            // then reset to the top row and X moved to 340 to start the second column.
            ForcedPerspectiveLabel.CopyFrom(DrawEffectsLabel);
            ForcedPerspectiveLabel.Y = DrawEffectsLabel.Y;
            ForcedPerspectiveLabel.X = 340;
            ForcedPerspectiveLabel.TranslationKey = LanguageKey.ForcedPerspective;

            ForcedPerspectiveCheck = new DXCheckControl(GamePage);
            ForcedPerspectiveCheck.CopyFrom(DrawEffectsCheck);
            ForcedPerspectiveCheck.Y = ForcedPerspectiveLabel.Y;
            // The 5-pixel gap from the label matches the left column's spacing.
            ForcedPerspectiveCheck.X = ForcedPerspectiveLabel.X + 5;

            DXLabelControl ShiftOneLabel = new DXLabelControl(GamePage);
            ShiftOneLabel.CopyFrom(ForcedPerspectiveLabel);
            // The right column accumulates Y from ForcedPerspectiveLabel the same way the left
            // column does from DrawEffectsLabel.
            ShiftOneLabel.Y += ForcedPerspectiveLabel.Height + 10;
            ShiftOneLabel.TranslationKey = LanguageKey.ShiftOpenChat;

            ShiftOneOpenChatCheck = new DXCheckControl(GamePage);
            ShiftOneOpenChatCheck.CopyFrom(ForcedPerspectiveCheck);
            ShiftOneOpenChatCheck.Y = ShiftOneLabel.Y;

            DXLabelControl HealthDisplayModeLabel = new DXLabelControl(GamePage);
            HealthDisplayModeLabel.CopyFrom(ShiftOneLabel);
            HealthDisplayModeLabel.Y += ShiftOneLabel.Height + 10;
            HealthDisplayModeLabel.TranslationKey = LanguageKey.HealthDisplayMode;

            HealthDisplayModeCheck = new DXCheckControl(GamePage);
            HealthDisplayModeCheck.CopyFrom(ShiftOneOpenChatCheck);
            HealthDisplayModeCheck.Y = HealthDisplayModeLabel.Y;

            DXLabelControl TargetDeadMonstersLabel = new DXLabelControl(GamePage);
            TargetDeadMonstersLabel.CopyFrom(HealthDisplayModeLabel);
            TargetDeadMonstersLabel.Y += HealthDisplayModeLabel.Height + 10;
            TargetDeadMonstersLabel.TranslationKey = LanguageKey.TargetDeadMonsters;

            TargetDeadMonstersCheck = new DXCheckControl(GamePage);
            TargetDeadMonstersCheck.CopyFrom(HealthDisplayModeCheck);
            TargetDeadMonstersCheck.Y = TargetDeadMonstersLabel.Y;

            DXLabelControl DurabilityPanelControl = new DXLabelControl(GamePage);
            DurabilityPanelControl.CopyFrom(TargetDeadMonstersLabel);
            DurabilityPanelControl.Y += TargetDeadMonstersLabel.Height + 10;
            DurabilityPanelControl.TranslationKey = LanguageKey.ShowDurabilityPanel;

            ShowDurabilityPanelCheck = new DXCheckControl(GamePage);
            ShowDurabilityPanelCheck.CopyFrom(TargetDeadMonstersCheck);
            ShowDurabilityPanelCheck.Y = DurabilityPanelControl.Y;

            DXLabelControl ShowGoldExperienceChatLabel = new DXLabelControl(GamePage);
            ShowGoldExperienceChatLabel.CopyFrom(DurabilityPanelControl);
            ShowGoldExperienceChatLabel.Y += DurabilityPanelControl.Height + 10;
            ShowGoldExperienceChatLabel.Text = "Show Gold/Exp in Chat";

            ShowGoldExperienceChatCheck = new DXCheckControl(GamePage);
            ShowGoldExperienceChatCheck.CopyFrom(ShowDurabilityPanelCheck);
            ShowGoldExperienceChatCheck.Y = ShowGoldExperienceChatLabel.Y;

            // XPercent and YPercent of 1 with pivots of 1 and offsets of −10 anchor the button 10
            // pixels in from the bottom-right corner of the Game page.
            KeyBindButton = new DXButtonControl(GamePage)
            {
                X= -10,
                XPercent = 1,
                XPivot = 1,
                Y= -10,
                YPercent = 1,
                YPivot = 1,
                Width = 100,
                LabelTranslationKey = LanguageKey.KeyBinds,
                Index = 13,
                Slice = new DXSlice(10)
            }; 
            // Only shows the key bind window; this dialog stays as it is underneath.
            KeyBindButton.MouseClick += (a, b) => KeyBindWindow.Show();
        }

        /// <summary>
        /// Uses the same row layout as the other pages: labels at X = 140 and rows at Y = 15, 50,
        /// 85, 120 and 155 for mute, background sound, and system, music and game volume. The
        /// volume rows use horizontal scroll bars instead of check boxes.
        /// </summary>
        private void CreateSoundPage()
        {
            DXLabelControl globalMuteLabel = new DXLabelControl(SoundPage)
            {
                X = 140,
                XPivot = 1,
                Y = 15,
                Height = 25,
                TranslationKey = LanguageKey.GlobalMute,
                TextYPercent = 0.5f,
                TextYPivot = 0.5f
            };

            // Width 200 here sets the width that BackgroundSoundCheck copies and the volume bars
            // then take as their own Width.
            GlobalMutelCheck = new DXCheckControl(SoundPage)
            {
                X = globalMuteLabel.X + 5,
                Width = 200,
                Y = globalMuteLabel.Y,
                Height = globalMuteLabel.Height
            };
            GlobalMutelCheck.CheckImage.XPercent = 0;
            GlobalMutelCheck.CheckImage.XPivot = 0;


            DXLabelControl backgroundSoundLabel = new DXLabelControl(SoundPage);
            backgroundSoundLabel.CopyFrom(globalMuteLabel);
            backgroundSoundLabel.Y += globalMuteLabel.Height + 10;
            backgroundSoundLabel.TranslationKey = LanguageKey.BackgroundSound;

            BackgroundSoundCheck = new DXCheckControl(SoundPage);
            BackgroundSoundCheck.CopyFrom(GlobalMutelCheck);
            BackgroundSoundCheck.Y = backgroundSoundLabel.Y;

            DXLabelControl systemVolumeLabel = new DXLabelControl(SoundPage);
            systemVolumeLabel.CopyFrom(backgroundSoundLabel);
            systemVolumeLabel.Y += backgroundSoundLabel.Height + 10;
            systemVolumeLabel.TranslationKey = LanguageKey.SystemVolume;

            // X and Width come from BackgroundSoundCheck so the bar lines up with the check
            // column. Y adds half the gap between the 25-pixel row height and
            // DXScrollBarControl.DefaultSize to centre the bar vertically in its row.
            SystemVolumeBar = new DXScrollBarControl(SoundPage, Orientation.Horizontal)
            {
                X = BackgroundSoundCheck.X,
                XPivot = 0,
                XPercent = 0,
                WidthPercent = 0,
                Y = systemVolumeLabel.Y + (systemVolumeLabel.Height - DXScrollBarControl.DefaultSize) / 2,
                YPercent = 0,
                YPivot = 0,
                Width = BackgroundSoundCheck.Width,
                MinValue = 0,
                MaxValue = 100
            };


            DXLabelControl musicVolumeLabel = new DXLabelControl(SoundPage);
            musicVolumeLabel.CopyFrom(systemVolumeLabel);
            musicVolumeLabel.Y += systemVolumeLabel.Height + 10;
            musicVolumeLabel.TranslationKey = LanguageKey.MusicVolume;

            MusicVolumeBar = new DXScrollBarControl(SoundPage, Orientation.Horizontal);
            // CopyFrom carries over the 0 to 100 range, X and Width, so only Y is recomputed with
            // the same centring formula for this row.
            MusicVolumeBar.CopyFrom(SystemVolumeBar);
            MusicVolumeBar.Y = musicVolumeLabel.Y + (musicVolumeLabel.Height - DXScrollBarControl.DefaultSize) / 2;



            DXLabelControl gameVolumeLabel = new DXLabelControl(SoundPage);
            gameVolumeLabel.CopyFrom(musicVolumeLabel);
            gameVolumeLabel.Y += musicVolumeLabel.Height + 10;
            gameVolumeLabel.TranslationKey = LanguageKey.GameVolume;

            // Copies MusicVolumeBar, which already carries SystemVolumeBar's layout and range.
            GameVolumeBar = new DXScrollBarControl(SoundPage, Orientation.Horizontal);
            GameVolumeBar.CopyFrom(MusicVolumeBar);
            GameVolumeBar.Y = gameVolumeLabel.Y + (gameVolumeLabel.Height - DXScrollBarControl.DefaultSize) / 2;
        }

        /// <summary>
        /// Rows at Y = 15, 50 and 85 for the use-config flag, IP address and port. The text boxes
        /// share the check box's X and 200-pixel width.
        /// </summary>
        private void CreateNetworkPage()
        {
            DXLabelControl useConfigLabel = new DXLabelControl(NetworkPage)
            {
                X = 140,
                XPivot = 1,
                Y = 15,
                Height = 25,
                TranslationKey = LanguageKey.UseConfigIP,
                TextYPercent = 0.5f,
                TextYPivot = 0.5f
            };

            UseConfigCheck = new DXCheckControl(NetworkPage)
            {
                X = useConfigLabel.X + 5,
                Width = 200,
                Y = useConfigLabel.Y,
                Height = useConfigLabel.Height
            };
            UseConfigCheck.CheckImage.XPercent = 0;
            UseConfigCheck.CheckImage.XPivot = 0;


            DXLabelControl IPAddressLabel = new DXLabelControl(NetworkPage);
            IPAddressLabel.CopyFrom(useConfigLabel);
            IPAddressLabel.Y += useConfigLabel.Height + 10;
            IPAddressLabel.TranslationKey = LanguageKey.IPAddress;

            // Positioned from UseConfigCheck rather than the label so the text box starts in the
            // same control column.
            IPAddressTextBox = new DXTextBoxControl(NetworkPage)
            {
                X = UseConfigCheck.X,
                Width = UseConfigCheck.Width,
                Y = IPAddressLabel.Y,
                Height = IPAddressLabel.Height
            };


            DXLabelControl portLabel = new DXLabelControl(NetworkPage);
            portLabel.CopyFrom(IPAddressLabel);
            portLabel.Y += IPAddressLabel.Height + 10;
            portLabel.TranslationKey = LanguageKey.Port;

            PortTextBox = new DXTextBoxControl(NetworkPage);
            PortTextBox.CopyFrom(IPAddressTextBox);
            PortTextBox.Y = portLabel.Y;
        }

        /// <summary>
        /// Copies every stored value into its control and is used both at construction and by
        /// Cancel. It reads from Envir.Settings only and writes nothing back.
        /// </summary>
        private void LoadSettings()
        {
            // A new Size is built from the stored width and height so the combo box can match it
            // against the Size items added from Globals.Resolutions.
            ResolutionComboBox.SelectedItem = new Size(Envir.Settings.ScreenWidth, Envir.Settings.ScreenHeight);
            ScreenModeComboBox.SelectedItem = Envir.Settings.ScreenMode;
            LanguageComboBox.SelectedItem = Envir.Settings.SelectedLanguage;
            ResizableCheck.Checked = Envir.Settings.Resizable;
            VSyncCheck.Checked = Envir.Settings.VSync;
            DebugLabelCheck.Checked = Envir.Settings.ShowDebugLabel;
            ClipMouseCheck.Checked = Envir.Settings.ClipMouse;

            GlobalMutelCheck.Checked = Envir.Settings.GlobalMute;
            BackgroundSoundCheck.Checked = Envir.Settings.SoundInBackground;
            // Stored volumes go straight into the bars, which accept 0 to 100.
            SystemVolumeBar.Value = Envir.Settings.SystemVolume;
            MusicVolumeBar.Value = Envir.Settings.MusicVolume;
            GameVolumeBar.Value = Envir.Settings.GameVolume;

            DrawEffectsCheck.Checked = Envir.Settings.DrawEffects;
            HealthBarsCheck.Checked = Envir.Settings.DrawHealthBars;
            PlayerNamesCheck.Checked = Envir.Settings.DrawPlayerNames;
            MonsterNamesCheck.Checked = Envir.Settings.DrawMonsterNames;
            NPCNamesCheck.Checked = Envir.Settings.DrawNPCNames;
            DamageNumbersCheck.Checked = Envir.Settings.DrawDamageNumbers;

            ForcedPerspectiveCheck.Checked = Envir.Settings.ForcePerspective;

            ShiftOneOpenChatCheck.Checked = Envir.Settings.ShiftOneOpenChat;
            HealthDisplayModeCheck.Checked = Envir.Settings.HealthDisplayMode;

            TargetDeadMonstersCheck.Checked = Envir.Settings.TargetDeadMonsters;

            DrawItemNamesCheck.Checked = Envir.Settings.DrawItemNames;
            ShowDurabilityPanelCheck.Checked = Envir.Settings.ShowDurabilityPanel;
            ShowGoldExperienceChatCheck.Checked = Envir.Settings.ShowGoldExperienceChat;

            UseConfigCheck.Checked = Envir.Settings.UseConfig;
            IPAddressTextBox.Text = Envir.Settings.IPAddress;
            // Formatted with the current culture, the same culture SaveSettings uses to parse it
            // back.
            PortTextBox.Text = Envir.Settings.Port.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Public and called by the Save button. It snapshots what is needed to detect graphics and
        /// language changes before overwriting anything. Then it writes the plain flags, applies
        /// sound settings only where they changed, and finally resets the device, refreshes the
        /// scene and switches language as needed.
        /// </summary>
        public void SaveSettings()
        {
            // Must be computed before the assignments below. Afterwards every comparison would be
            // equal and a changed resolution would never trigger ResetDevice. For example,
            // toggling only VSync makes this true; changing only the language leaves it false.
            bool changedGraphics = Envir.Settings.VSync != VSyncCheck.Checked ||
                                   Envir.Settings.Resizable != ResizableCheck.Checked ||
                                   Envir.Settings.ScreenWidth != ResolutionComboBox.SelectedItem.Width ||
                                   Envir.Settings.ScreenHeight != ResolutionComboBox.SelectedItem.Height ||
                                   Envir.Settings.ScreenMode != ScreenModeComboBox.SelectedItem;

            // Captures the active language name now so that, once SelectedLanguage is overwritten,
            // the block at the end can tell whether a reload is needed.
            string oldLanguage = Envir.Language.Name;

            Envir.Settings.ScreenWidth = ResolutionComboBox.SelectedItem.Width;
            Envir.Settings.ScreenHeight = ResolutionComboBox.SelectedItem.Height;
            Envir.Settings.ScreenMode = ScreenModeComboBox.SelectedItem;
            // Falls back to the first configured language when no item is selected, so
            // SelectedLanguage is not set to null.
            Envir.Settings.SelectedLanguage = LanguageComboBox.SelectedItem ?? Globals.Languages[0];
            Envir.Settings.Resizable = ResizableCheck.Checked;
            Envir.Settings.VSync = VSyncCheck.Checked;
            Envir.Settings.ShowDebugLabel = DebugLabelCheck.Checked;
            Envir.Settings.ClipMouse = ClipMouseCheck.Checked;

            Envir.Settings.DrawEffects = DrawEffectsCheck.Checked;
            Envir.Settings.DrawHealthBars = HealthBarsCheck.Checked;
            Envir.Settings.DrawPlayerNames = PlayerNamesCheck.Checked;
            Envir.Settings.DrawMonsterNames = MonsterNamesCheck.Checked;
            Envir.Settings.DrawNPCNames = NPCNamesCheck.Checked;
            Envir.Settings.DrawDamageNumbers = DamageNumbersCheck.Checked;

            Envir.Settings.ForcePerspective = ForcedPerspectiveCheck.Checked;
            Envir.Settings.ShiftOneOpenChat = ShiftOneOpenChatCheck.Checked;
            Envir.Settings.HealthDisplayMode = HealthDisplayModeCheck.Checked;


            Envir.Settings.TargetDeadMonsters = TargetDeadMonstersCheck.Checked;

            Envir.Settings.DrawItemNames = DrawItemNamesCheck.Checked;

            Envir.Settings.ShowDurabilityPanel = ShowDurabilityPanelCheck.Checked;
            Envir.Settings.ShowGoldExperienceChat = ShowGoldExperienceChatCheck.Checked;



            Envir.Settings.UseConfig = UseConfigCheck.Checked;
            // The IP text is stored as typed; only the port is validated by parsing.
            Envir.Settings.IPAddress = IPAddressTextBox.Text;

            // Muting stops all sounds immediately. Unmuting only stores the flag, and nothing is
            // restarted here.
            if (Envir.Settings.GlobalMute != GlobalMutelCheck.Checked)
            {
                Envir.Settings.GlobalMute = GlobalMutelCheck.Checked;
                if (Envir.Settings.GlobalMute) Envir.StopAllSounds();
            }

            // Every loaded sound gets UpdateFlags after the flag is stored, so each one reads the
            // new background-sound setting.
            if (Envir.Settings.SoundInBackground != BackgroundSoundCheck.Checked)
            {
                Envir.Settings.SoundInBackground = BackgroundSoundCheck.Checked;

                foreach (KeyValuePair<SoundFile, MirSound> pair in Envir.SoundList)
                {
                    pair.Value.UpdateFlags();
                }
            }

            // Each volume change is pushed only to sounds of the matching type. System covers
            // System sounds, Music covers both Music and MusicLoop, and Game covers Game sounds.
            // Each sound gets the new Volume and then UpdateVolume.
            if (Envir.Settings.SystemVolume != (int)SystemVolumeBar.Value)
            {
                Envir.Settings.SystemVolume = (int)SystemVolumeBar.Value;

                // Filtering on Type keeps a system volume change from altering music or game
                // sounds.
                foreach (KeyValuePair<SoundFile, MirSound> pair in Envir.SoundList.Where(pair => pair.Value.Type == SoundType.System))
                {
                    pair.Value.Volume = Envir.Settings.SystemVolume;
                    pair.Value.UpdateVolume();
                }
            }

            if (Envir.Settings.MusicVolume != (int)MusicVolumeBar.Value)
            {
                Envir.Settings.MusicVolume = (int)MusicVolumeBar.Value;

                // Both one-shot and looping music follow MusicVolume.
                foreach (KeyValuePair<SoundFile, MirSound> pair in Envir.SoundList.Where(pair => pair.Value.Type is SoundType.Music or SoundType.MusicLoop))
                {
                    pair.Value.Volume = Envir.Settings.MusicVolume;
                    pair.Value.UpdateVolume();
                }
            }

            if (Envir.Settings.GameVolume != (int)GameVolumeBar.Value)
            {
                Envir.Settings.GameVolume = (int)GameVolumeBar.Value;

                foreach (KeyValuePair<SoundFile, MirSound> pair in Envir.SoundList.Where(pair => pair.Value.Type == SoundType.Game))
                {
                    pair.Value.Volume = Envir.Settings.GameVolume;
                    pair.Value.UpdateVolume();
                }
            }

            // A value that does not parse as an int, such as empty or non-numeric text, leaves the
            // stored Port unchanged.
            if (int.TryParse(PortTextBox.Text, System.Globalization.CultureInfo.CurrentCulture, out int port))
                Envir.Settings.Port = port;

            // Runs after all settings are written, so the reset sees the new resolution, screen
            // mode, resizable flag and VSync.
            if (changedGraphics)
                Manager.Graphics.ResetDevice();

            // Applied on every save, whether or not the flag changed.
            Manager.DebugLabelControl.IsVisible = Envir.Settings.ShowDebugLabel;
            // Only when a GameScene is active. It is re-laid out on every save, not just on
            // resolution changes, and the durability window's visibility follows the saved flag.
            if (Envir.DXManager.Scene is GameScene gameScene)
            {
                gameScene.ResolutionChanged();
                gameScene.MainUI.SetLayout();
                gameScene.DurabilityWindow.IsVisible = Envir.Settings.ShowDurabilityPanel;
            }

            // Compares the newly saved language with the name captured before the writes.
            if (Envir.Settings.SelectedLanguage != oldLanguage)
            {
                // LoadLanguage runs first, so the queued message carries the newly loaded
                // Language.Name and UpdateLabels then redraws text in that language.
                Envir.LoadLanguage();
                Envir.Enqueue(new Shared.Network.Game.LanguageSelected {LanguageName = Envir.Language.Name});
                Envir.UpdateLabels();
            }
        }

        #endregion
    }
}
