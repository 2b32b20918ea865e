using DXLibrary.Controls;
using Game.Enums;
using Shared.Enums;
using Shared.Network.Game;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    /// <summary>
    /// The chat box at the bottom left: one tab per ChatSettings entry of the game settings (a
    /// "Chat" tab is made when there are none), and a line to type in. Enter sends the line in the
    /// chosen ChatMode and gives the keyboard back to the game; the mode button steps through the
    /// modes. A line that starts with one of the mode prefixes ("/name " to whisper, "!" to shout,
    /// "@" for a command) is sent as typed.
    /// </summary>
    public class ChatTabControl : DXControl
    {
        public GameScene Scene { get; }

        public DXTabControl TabControl { get; }

        public List<ChatTabPageControl> ChatPages { get; } = new List<ChatTabPageControl>();

        public DXButtonControl ModeButton { get; }

        public DXTextBoxControl TextBox { get; }

        public ChatMode Mode
        {
            get;
            set => SetProperty(ref field, value);
        } = ChatMode.Normal;

        public ChatTabControl(GameScene scene) : base(scene)
        {
            Scene = scene;

            XPercent = 0F;
            XPivot = 0F;
            YPercent = 1F;
            YPivot = 1F;
            X = 5;
            Y = -5;
            Width = 420;
            Height = 150;
            PassThrough = true;

            TabControl = new DXTabControl(this)
            {
                Width = Width,
                Height = Height - 25,
                PassThrough = true,
            };

            ModeButton = new DXButtonControl(this)
            {
                Y = Height - 23,
                Width = 70,
                Height = 23,
                Label = { Text = ChatMode.Normal.ToString() },
            };
            ModeButton.MouseClick += (o, e) => Mode = Mode >= ChatMode.Last ? ChatMode.First : Mode + 1;

            TextBox = new DXTextBoxControl(this)
            {
                X = ModeButton.Width + 2,
                Y = Height - 23,
                Width = Width - ModeButton.Width - 2,
                Height = 23,
                MaxLength = 200,
            };
            TextBox.TextBox.KeyPress += TextBoxOnKeyPress;

            if (Scene.Envir.Settings.ChatSettings.Count == 0)
                Scene.Envir.Settings.ChatSettings.Add(new ChatSettings());

            foreach (ChatSettings settings in Scene.Envir.Settings.ChatSettings)
                AddPage(settings);
        }

        public ChatTabPageControl AddPage(ChatSettings settings)
        {
            ChatTabPageControl page = new ChatTabPageControl(TabControl, settings, Scene);
            ChatPages.Add(page);
            return page;
        }

        public void RemovePage(ChatTabPageControl page)
        {
            ChatPages.Remove(page);
            page.Dispose();
        }

        /// <summary>
        /// Starts a whisper to the name: the line is set to "/name " with the cursor after it.
        /// </summary>
        public void OpenPM(string name)
        {
            Mode = ChatMode.Whisper;
            TextBox.Text = $"/{name} ";
            TextBox.SetFocus();
            TextBox.TextBox.SelectionStart = TextBox.Text.Length;
        }

        /// <summary>
        /// The prefix the server reads the mode from; a whisper's prefix is followed by the name.
        /// </summary>
        private static string GetPrefix(ChatMode mode) => mode switch
        {
            ChatMode.Whisper => "/",
            ChatMode.Shout => "!",
            ChatMode.Group => "!!",
            ChatMode.Guild => "!~",
            ChatMode.Global => "!@",
            ChatMode.Map => "!#",
            _ => string.Empty,
        };

        /// <summary>
        /// The line as sent: empty text sends nothing, a line already starting with '/', '!' or '@'
        /// goes as typed, anything else gets the mode's prefix.
        /// </summary>
        public static string GetMessage(ChatMode mode, string text)
        {
            text = text?.Trim();

            if (string.IsNullOrEmpty(text)) return null;

            if (text[0] is '/' or '!' or '@') return text;

            return GetPrefix(mode) + text;
        }

        private void TextBoxOnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != '\r') return;

            e.Handled = true;

            string message = GetMessage(Mode, TextBox.Text);
            TextBox.Text = string.Empty;

            // Sending hands the keyboard back to the game, so its key binds work again.
            Manager.ActiveTextBox = null;

            if (message != null)
                Scene.Envir.Enqueue(new Chat { Message = message });
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Mode) && ModeButton != null)
                ModeButton.Label.Text = Mode.ToString();
        }
    }
}
