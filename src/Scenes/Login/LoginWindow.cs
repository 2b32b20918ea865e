/*
 * Lays out the login form and drives its single request. Any text change in either box calls
 * UpdateUI, which sets the border colours and the button state. Enter in either box, or a button
 * click, ends in Login. Login latches LoginAttempted and keeps the sent pair. LoginScene clears
 * the latch when its LoginResponse arrives and reads the pair on success. LoginScene also calls
 * Login itself for an automatic login, and calls UpdateUI on every Process. The forgot-password
 * label hands over to the scene's key request window.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;
using Shared.Network.Game;

namespace Game.Scenes.Login
{
    /// <summary>
    /// Account and password entry with the remember-details box. The login button works once the
    /// server is connected and both fields are filled, and stays off while a login is pending.
    /// </summary>
    public class LoginWindow : DXWindowControl
    {
        public LoginScene Scene { get; }

        public DXLabelControl EMailLabel { get; set; }
        public DXTextBoxControl EMailTextBox { get; set; }
        public DXLabelControl PasswordLabel { get; set; }
        public DXTextBoxControl PasswordTextBox { get; set; }
        public DXCheckControl RememberCheckBox { get; set; }
        public DXLabelControl RememberLabel { get; set; }
        public DXButtonControl LoginButton { get; set; }
        public DXLabelControl ForgotPasswordLabel { get; set; }

        /// <summary>
        /// Set by Login and cleared by LoginScene when the response arrives; while it is true,
        /// Login returns early and CanLogin is false, so a second press cannot send a duplicate
        /// login.
        /// </summary>
        public bool LoginAttempted { get; set; }

        /// <summary>What the pending login sent, kept for the scene once it succeeds.</summary>
        public string SentEMailAddress { get; private set; }
        public string SentPassword { get; private set; }

        /// <summary>
        /// Recomputed on every read, so a dropped connection or an emptied box turns it false at
        /// the next UpdateUI.
        /// </summary>
        public bool CanLogin => Scene.Envir.Connection != null && !LoginAttempted &&
                                !string.IsNullOrEmpty(EMailTextBox.Text) && !string.IsNullOrEmpty(PasswordTextBox.Text);

        public LoginWindow(LoginScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.LogIn;
            Footer.IsVisible = false;
            CloseButton.IsVisible = false;
            CanMove = false;

            EMailLabel = new DXLabelControl(ClientArea)
            {
                X = 125,
                XPivot = 1,
                Y = 15,
                Height = 25,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                TranslationKey = LanguageKey.EMailAddress
            };

            // The saved address is only filled in when RememberDetails is set; otherwise the box
            // starts empty.
            EMailTextBox = new DXTextBoxControl(ClientArea)
            {
                WidthPercent = 1F,
                X = 130,
                Y = EMailLabel.Y,
                Width = -150,
                Text = Scene.Envir.Settings.RememberDetails ? Scene.Envir.Settings.EMailAddress : string.Empty,
            };

            PasswordLabel = new DXLabelControl(ClientArea);
            // The password row is built from the account row's label and box, then placed 5 pixels
            // below the account label's bottom edge.
            PasswordLabel.CopyFrom(EMailLabel);
            PasswordLabel.Y = EMailLabel.Area.Bottom + 5;
            PasswordLabel.TranslationKey = LanguageKey.Password;

            PasswordTextBox = new DXTextBoxControl(ClientArea);
            PasswordTextBox.CopyFrom(EMailTextBox);
            PasswordTextBox.Y = PasswordLabel.Y;
            PasswordTextBox.IsPassword = true;
            PasswordTextBox.Text = Scene.Envir.Settings.RememberDetails ? Scene.Envir.Settings.Password : string.Empty;

            RememberLabel = new DXLabelControl(ClientArea);
            RememberLabel.CopyFrom(PasswordLabel);
            RememberLabel.Y = PasswordLabel.Area.Bottom + 5;
            RememberLabel.TranslationKey = LanguageKey.RememberDetails;

            // Starts from the saved choice; LoginScene writes the box's state back to the settings
            // only after a successful login.
            RememberCheckBox = new DXCheckControl(ClientArea)
            {
                X = 130,
                Y = RememberLabel.Y,
                Height = RememberLabel.Height,
                Checked = Scene.Envir.Settings.RememberDetails,
            };
            RememberCheckBox.CheckImage.XPercent = 0;
            RememberCheckBox.CheckImage.XPivot = 0;

            LoginButton = new DXButtonControl(ClientArea);
            LoginButton.CopyFrom(PasswordTextBox);
            // The button sits 15 pixels under the remember row.
            LoginButton.Y = RememberLabel.Area.Bottom + 15;
            LoginButton.LabelTranslationKey = LanguageKey.LogIn;

            ForgotPasswordLabel = new DXLabelControl(ClientArea);
            ForgotPasswordLabel.CopyFrom(LoginButton);
            ForgotPasswordLabel.Y = LoginButton.Area.Bottom + 5;
            ForgotPasswordLabel.TextXPercent = 0.5F;
            ForgotPasswordLabel.TextXPivot = 0.5F;
            ForgotPasswordLabel.TextYPercent = 0.5F;
            ForgotPasswordLabel.TextYPivot = 0.5F;
            ForgotPasswordLabel.BackColour = Color.Empty;
            ForgotPasswordLabel.BorderColour = Color.Empty;
            ForgotPasswordLabel.TranslationKey = LanguageKey.RequestResetPasswordKey;

            // Both boxes share one handler, so typing in either box refreshes the borders and the
            // button.
            EMailTextBox.PropertyChanged += TextBoxOnPropertyChanged;
            PasswordTextBox.PropertyChanged += TextBoxOnPropertyChanged;

            // When TextBox is null, that box gets no Enter handling and only the button can log
            // in.
            if (EMailTextBox.TextBox != null)
                EMailTextBox.TextBox.KeyPress += TextBoxOnKeyPress;

            if (PasswordTextBox.TextBox != null)
                PasswordTextBox.TextBox.KeyPress += TextBoxOnKeyPress;

            LoginButton.MouseClick += (_, _) => Login(EMailTextBox.Text, PasswordTextBox.Text);
            ForgotPasswordLabel.MouseEnter += (_, _) => ForgotPasswordLabel.FontColour = Color.Yellow;
            ForgotPasswordLabel.MouseLeave += (_, _) => ForgotPasswordLabel.FontColour = Color.White;
            // This window hides before the key request window shows; that window's close button
            // shows this one again.
            ForgotPasswordLabel.MouseClick += (_, _) =>
            {
                Hide();
                Scene.ResetPasswordKeyRequestWindow.Show();
            };

            AutoSetClientWidth(15, 300);
            AutoSetClientHeight();

            // Focus starts in the account box.
            EMailTextBox.SetFocus();
            UpdateUI();
        }

        public override void Show()
        {
            // The account box takes focus again each time the window is shown after a reset flow.
            base.Show();

            EMailTextBox.SetFocus();
        }

        /// <summary>Greys the login button while a login cannot be sent.</summary>
        public void UpdateUI()
        {
            // Gray marks an empty box and Green a filled one.
            EMailTextBox.BorderColour = string.IsNullOrEmpty(EMailTextBox.Text) ? Color.Gray : Color.Green;
            PasswordTextBox.BorderColour = string.IsNullOrEmpty(PasswordTextBox.Text) ? Color.Gray : Color.Green;

            LoginButton.IsEnabled = CanLogin;
        }

        /// <summary>Sends the account and password; one login at a time.</summary>
        public void Login(string eMailAddress, string password)
        {
            // Only the connection and the latch are checked, not the text, so LoginScene's
            // automatic login can pass stored values that never appear in the boxes.
            if (Scene.Envir.Connection == null || LoginAttempted) return;

            LoginAttempted = true;
            // The sent values are kept rather than read back from the boxes later, because the
            // user may edit the boxes before the reply comes.
            SentEMailAddress = eMailAddress;
            SentPassword = password;

            Scene.Envir.Enqueue(new Shared.Network.Game.Login { EMailAddress = eMailAddress, Password = password });

            // Greys the button at once instead of waiting for the scene's next Process.
            UpdateUI();
        }

        private void TextBoxOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored, so only edits to the text refresh the
            // form.
            if (e.PropertyName != nameof(DXControl.Text)) return;

            UpdateUI();
        }

        private void TextBoxOnKeyPress(object sender, KeyPressEventArgs e)
        {
            // (char)Keys.Enter is 13, the carriage return a text box receives for Enter.
            if (e.KeyChar != (char)Keys.Enter) return;

            // Marked handled so the text box does not also act on the key.
            e.Handled = true;

            // Enter moves on from an empty account box, and logs in from a filled form.
            if (string.IsNullOrEmpty(EMailTextBox.Text))
            {
                EMailTextBox.SetFocus();
                return;
            }

            if (string.IsNullOrEmpty(PasswordTextBox.Text))
            {
                PasswordTextBox.SetFocus();
                return;
            }

            // Still checked here: with no connection, or a login pending, Enter on a filled form
            // does nothing.
            if (CanLogin)
                Login(EMailTextBox.Text, PasswordTextBox.Text);
        }
    }
}
