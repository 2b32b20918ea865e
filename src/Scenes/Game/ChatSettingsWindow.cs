/*
 * Ties a tab picker, a name box and a grid of filter check boxes to the ChatSettings object of the
 * chosen chat page. Page is recomputed on every read by matching the combo's selected settings
 * against the live pages, so each handler acts on whatever tab is selected at that moment. Show
 * and the add and remove buttons rebuild the combo through RefreshTabs, whose selection change
 * drives UpdateDisplay. Every edit writes straight into the settings object and ends in Changed.
 */
using DXLibrary.Controls;
using Shared.Enums;
using System.Linq;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Edits the chat tabs: pick a tab, rename it, switch its message filters on and off, add a
    /// tab or remove one (the last tab stays). Changes act on the tab's ChatSettings at once and
    /// are kept with the game settings.
    /// </summary>
    public class ChatSettingsWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public DXComboBoxControl<ChatSettings> TabComboBox { get; }
        public DXTextBoxControl NameTextBox { get; }
        public DXButtonControl AddButton { get; }
        public DXButtonControl RemoveButton { get; }

        private readonly Dictionary<string, DXCheckControl> Checks = new Dictionary<string, DXCheckControl>();

        /// <summary>
        /// Null when nothing is selected or the selected settings belong to no open page; every
        /// handler checks for this first.
        /// </summary>
        private ChatTabPageControl Page => Scene.ChatTabControl.ChatPages.FirstOrDefault(x => x.Settings == TabComboBox.SelectedItem);

        public ChatSettingsWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Filter;
            Footer.IsVisible = false;
            IsVisible = false;

            TabComboBox = new DXComboBoxControl<ChatSettings>(ClientArea)
            {
                X = 15,
                Y = 15,
                Width = 150,
                Height = 25,
            };
            TabComboBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(TabComboBox.SelectedItem)) UpdateDisplay();
            };

            NameTextBox = new DXTextBoxControl(ClientArea)
            {
                X = 15,
                Y = TabComboBox.Area.Bottom + 5,
                Width = 150,
                Height = 25,
                MaxLength = 15,
            };
            NameTextBox.PropertyChanged += (o, e) =>
            {
                // A blank name is ignored, so a tab never loses its title; the text box caps names
                // at 15 characters.
                if (e.PropertyName != nameof(NameTextBox.Text) || Page == null || string.IsNullOrWhiteSpace(NameTextBox.Text)) return;

                Page.Settings.Name = NameTextBox.Text;
                Page.Text = NameTextBox.Text;
                Changed();
            };

            float y = NameTextBox.Area.Bottom + 10;
            int column = 0;
            // Each check box's text is the name of the ChatSettings property it drives, and that
            // name is also its key in Checks, so the setters and UpdateDisplay find the property
            // by reflection through nameof.
            foreach (string name in new[] { nameof(ChatSettings.Normal), nameof(ChatSettings.Whisper), nameof(ChatSettings.Map), nameof(ChatSettings.Global),
                                            nameof(ChatSettings.Group), nameof(ChatSettings.Guild), nameof(ChatSettings.ItemGain), nameof(ChatSettings.Experience),
                                            nameof(ChatSettings.System), nameof(ChatSettings.Hint), nameof(ChatSettings.Battle), nameof(ChatSettings.Notify),
                                            nameof(ChatSettings.PreserveChat) })
            {
                DXCheckControl check = new DXCheckControl(ClientArea)
                {
                    X = 15 + column * 120,
                    Y = y,
                    Text = name,
                };
                string setting = name;
                check.PropertyChanged += (o, e) =>
                {
                    if (e.PropertyName != nameof(DXCheckControl.Checked) || Page == null) return;

                    typeof(ChatSettings).GetProperty(setting).SetValue(Page.Settings, check.Checked);
                    Changed();
                };
                Checks[name] = check;

                // Two columns 120 apart, with a new row after every second box. The thirteen names
                // fill six rows and leave one box alone on a seventh, which the extra step after
                // the loop covers, putting the buttons 7 × 22 = 154 below the first row plus a 10
                // gap.
                if (++column == 2)
                {
                    column = 0;
                    y += 22;
                }
            }
            if (column > 0) y += 22;

            AddButton = new DXButtonControl(ClientArea)
            {
                X = 15,
                Y = y + 10,
                Width = 110,
                Height = 25,
                LabelTranslationKey = LanguageKey.Add,
            };
            AddButton.MouseClick += (o, e) => AddTab();

            RemoveButton = new DXButtonControl(ClientArea)
            {
                X = AddButton.Area.Right + 10,
                Y = y + 10,
                Width = 110,
                Height = 25,
                LabelTranslationKey = LanguageKey.Remove,
            };
            RemoveButton.MouseClick += (o, e) => RemoveTab();

            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        public override void Show()
        {
            base.Show();

            RefreshTabs(Page ?? Scene.ChatTabControl.ChatPages.FirstOrDefault());
        }

        private void RefreshTabs(ChatTabPageControl selected)
        {
            TabComboBox.List.ClearItems();
            TabComboBox.List.AddItems(Scene.ChatTabControl.ChatPages.Select(x => x.Settings));
            // Setting the selection raises the change that calls UpdateDisplay; the call after it
            // refreshes the controls even when no change is raised.
            TabComboBox.SelectedItem = selected?.Settings;
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            RemoveButton.IsEnabled = Page != null && Scene.ChatTabControl.ChatPages.Count > 1;
            NameTextBox.IsEnabled = Page != null;

            if (Page == null) return;

            // These assignments fire the same handlers as user edits, which write the values just
            // read back into the same settings.
            NameTextBox.Text = Page.Settings.Name;

            foreach (KeyValuePair<string, DXCheckControl> pair in Checks)
                pair.Value.Checked = (bool)typeof(ChatSettings).GetProperty(pair.Key).GetValue(Page.Settings);
        }

        private void AddTab()
        {
            // The name counts existing pages: with two tabs the new one is "Chat 3".
            ChatSettings settings = new ChatSettings { Name = $"Chat {Scene.ChatTabControl.ChatPages.Count + 1}" };

            Scene.Envir.Settings.ChatSettings.Add(settings);
            ChatTabPageControl page = Scene.ChatTabControl.AddPage(settings);
            Changed();

            RefreshTabs(page);
        }

        private void RemoveTab()
        {
            if (Page == null || Scene.ChatTabControl.ChatPages.Count <= 1) return;

            // The settings are removed before the page because Page is looked up afresh each time;
            // once the page has left ChatPages, Page would return null.
            Scene.Envir.Settings.ChatSettings.Remove(Page.Settings);
            Scene.ChatTabControl.RemovePage(Page);
            Changed();

            RefreshTabs(Scene.ChatTabControl.ChatPages.FirstOrDefault());
        }

        private void Changed()
        {
            // Stamps the chat settings with the local time of the latest edit.
            Scene.Envir.Settings.ChatLastModified = DateTime.Now;
        }
    }
}
