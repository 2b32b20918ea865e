/*
 * Collects an account address and sends one RequestPasswordReset at a time. RequestAttempted
 * latches when the request is sent, and LoginScene clears it when RequestPasswordResetResponse
 * arrives. On success, LoginScene swaps this window for the reset window. Each Show copies the
 * address from the login window, so the form opens with whatever was typed there.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Network.Game;

namespace Game.Scenes.Login
{
    /// <summary>
    /// Asks the server to mail a reset key for an account. It starts hidden; closing it returns to
    /// the login window, and "enter key" goes on to the reset window.
    /// </summary>
    public class ResetPasswordKeyRequestWindow : DXWindowControl
    {
        public LoginScene Scene { get; }

        public DXLabelControl EMailLabel { get; set; }
        public DXTextBoxControl EMailTextBox { get; set; }
        public DXButtonControl RequestButton { get; set; }
        public DXLabelControl HaveKeyLabel { get; set; }

        /// <summary>
        /// Set by Request and cleared by LoginScene when the response arrives; while it is true,
        /// CanRequest is false.
        /// </summary>
        public bool RequestAttempted { get; set; }

        public bool CanRequest => !string.IsNullOrEmpty(EMailTextBox.Text) && !RequestAttempted;

        public ResetPasswordKeyRequestWindow(LoginScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.RequestResetPasswordKey;
            Footer.IsVisible = false;
            // Starts hidden; the login window's forgot-password label is what shows it.
            IsVisible = false;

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

            EMailTextBox = new DXTextBoxControl(ClientArea)
            {
                WidthPercent = 1F,
                X = 130,
                Y = EMailLabel.Y,
                Width = -150
            };

            RequestButton = new DXButtonControl(ClientArea);
            RequestButton.CopyFrom(EMailTextBox);
            RequestButton.Y = EMailLabel.Area.Bottom + 15;
            RequestButton.LabelTranslationKey = LanguageKey.SendResetPasswordKey;

            HaveKeyLabel = new DXLabelControl(ClientArea);
            HaveKeyLabel.CopyFrom(RequestButton);
            HaveKeyLabel.Y = RequestButton.Area.Bottom + 5;
            HaveKeyLabel.TextXPercent = 0.5F;
            HaveKeyLabel.TextXPivot = 0.5F;
            HaveKeyLabel.TextYPercent = 0.5F;
            HaveKeyLabel.TextYPivot = 0.5F;
            HaveKeyLabel.BackColour = Color.Empty;
            HaveKeyLabel.BorderColour = Color.Empty;
            HaveKeyLabel.TranslationKey = LanguageKey.EnterResetPasswordKey;

            // Only text changes refresh the border and the button.
            EMailTextBox.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(DXControl.Text)) UpdateUI();
            };
            // Enter sends only when CanRequest holds, and is marked handled either way so the box
            // does not act on it.
            if (EMailTextBox.TextBox != null)
                EMailTextBox.TextBox.KeyPress += (o, e) =>
                {
                    if (e.KeyChar != (char)Keys.Enter) return;
                    e.Handled = true;
                    if (CanRequest) Request();
                };

            RequestButton.MouseClick += (_, _) => Request();
            // Closing returns to the login window.
            CloseButton.MouseClick += (_, _) => Scene.LoginWindow.Show();
            HaveKeyLabel.MouseEnter += (_, _) => HaveKeyLabel.FontColour = Color.Yellow;
            HaveKeyLabel.MouseLeave += (_, _) => HaveKeyLabel.FontColour = Color.White;
            // Hides itself before showing the reset window, so only one of the two is open.
            HaveKeyLabel.MouseClick += (_, _) =>
            {
                Hide();
                Scene.ResetPasswordWindow.Show();
            };

            AutoSetClientWidth(15, 300);
            AutoSetClientHeight();

            UpdateUI();
        }

        public override void Show()
        {
            base.Show();

            // Overwrites anything typed here earlier with the login window's current address.
            EMailTextBox.Text = Scene.LoginWindow.EMailTextBox.Text;
            EMailTextBox.SetFocus();
        }

        public void UpdateUI()
        {
            EMailTextBox.BorderColour = string.IsNullOrEmpty(EMailTextBox.Text) ? Color.Gray : Color.Green;
            RequestButton.IsEnabled = CanRequest;
        }

        public void Request()
        {
            // Request checks CanRequest itself, so the button click, which calls it without a
            // check, still sends only one request at a time.
            if (!CanRequest) return;

            RequestAttempted = true;
            Scene.Envir.Enqueue(new RequestPasswordReset { EMailAddress = EMailTextBox.Text });
            // Greys the button right after sending.
            UpdateUI();
        }
    }
}
