/*
 * Runs the password-reset form on the login scene: the user enters a reset key and the new
 * password twice. Every text change runs UpdateUI, which recomputes three validity flags, colours
 * each box's border and enables the reset button only when CanReset holds. Reset marks the
 * attempt, queues a ResetPassword message with the key and new password, and refreshes the form.
 * Pressing Enter in any box focuses the first invalid field or submits. Closing returns to the
 * login window, and the link label switches to the key-request window.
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
    public class ResetPasswordWindow : DXWindowControl
    {
        public LoginScene Scene { get; }

        public DXLabelControl ResetPasswordKeyLabel { get; set; }
        public DXTextBoxControl ResetPasswordKeyTextBox { get; set; }
        public DXLabelControl NewPassword1Label { get; set; }
        public DXTextBoxControl NewPassword1TextBox { get; set; }
        public DXLabelControl NewPassword2Label { get; set; }
        public DXTextBoxControl NewPassword2TextBox { get; set; }
        public DXLabelControl RequestResetPasswordKeyLabel { get; set; }
        public DXButtonControl ResetAccountButton { get; set; }

        /// <summary>
        /// Recomputed only in UpdateUI. CanReset and the Enter handler read them.
        /// </summary>
        public bool ResetPasswordKeyValid { get; set; }
        public bool NewPassword1Valid { get; set; }
        public bool NewPassword2Valid { get; set; }

        /// <summary>
        /// This class only sets it to true, and only in Reset. Once it is set, CanReset stays
        /// false.
        /// </summary>
        public bool ResetAttempted { get; set; }
        
        public bool CanReset => ResetPasswordKeyValid && NewPassword1Valid && NewPassword2Valid && !ResetAttempted;

        public ResetPasswordWindow(LoginScene scene) : base(scene)
        {
            Scene = scene;

            Parent = scene;
            Title.TranslationKey = LanguageKey.ResetPassword;

            Footer.IsVisible = false;

            IsVisible = false;

            ResetPasswordKeyLabel = new DXLabelControl(ClientArea)
            {
                X = 125,
                XPivot = 1,
                Y = 15,
                Height = 25,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                TranslationKey = LanguageKey.ResetPasswordKey
            };

            // Width -150 with WidthPercent 1 makes the box the client width minus 150, starting at
            // X 130 beside the right-aligned label.
            ResetPasswordKeyTextBox = new DXTextBoxControl(ClientArea)
            {
                WidthPercent = 1F,
                X = 130,
                Y = ResetPasswordKeyLabel.Y,
                Width = -150
            };
            
            // Each later label and box copies the layout of the control above it, then moves its
            // own Y down, so the columns line up.
            NewPassword1Label = new DXLabelControl(ClientArea);
            NewPassword1Label.CopyFrom(ResetPasswordKeyLabel);
            NewPassword1Label.Y = ResetPasswordKeyLabel.Area.Bottom + 5;
            NewPassword1Label.TranslationKey = LanguageKey.NewPassword;

            NewPassword1TextBox = new DXTextBoxControl(ClientArea);
            NewPassword1TextBox.CopyFrom(ResetPasswordKeyTextBox);
            NewPassword1TextBox.Y = NewPassword1Label.Y;
            NewPassword1TextBox.IsPassword = true;

            NewPassword2Label = new DXLabelControl(ClientArea);
            NewPassword2Label.CopyFrom(NewPassword1Label);
            NewPassword2Label.Y = NewPassword1Label.Area.Bottom + 5;
            NewPassword2Label.TranslationKey = LanguageKey.ConfirmPassword;
            
            NewPassword2TextBox = new DXTextBoxControl(ClientArea);
            NewPassword2TextBox.CopyFrom(NewPassword1TextBox);
            NewPassword2TextBox.Y = NewPassword2Label.Y;
            NewPassword2TextBox.IsPassword = true;

            // Copies the text box layout so the button lines up with the boxes, placed 15 below
            // the last row.
            ResetAccountButton = new DXButtonControl(ClientArea);
            ResetAccountButton.CopyFrom(NewPassword2TextBox);
            ResetAccountButton.Y = NewPassword2Label.Area.Bottom + 15;
            ResetAccountButton.LabelTranslationKey = LanguageKey.ResetAccount;

            // Copies the button's layout, then centres its text and clears the background and
            // border, so it reads as a clickable link.
            RequestResetPasswordKeyLabel = new DXLabelControl(ClientArea);
            RequestResetPasswordKeyLabel.CopyFrom(ResetAccountButton);
            RequestResetPasswordKeyLabel.Y = ResetAccountButton.Area.Bottom + 5;
            RequestResetPasswordKeyLabel.TextXPercent = 0.5F;
            RequestResetPasswordKeyLabel.TextXPivot = 0.5F;
            RequestResetPasswordKeyLabel.TextYPercent = 0.5F;
            RequestResetPasswordKeyLabel.TextYPivot = 0.5F;
            RequestResetPasswordKeyLabel.BackColour = Color.Empty;
            RequestResetPasswordKeyLabel.BorderColour = Color.Empty;
            RequestResetPasswordKeyLabel.TranslationKey = LanguageKey.EnterResetPasswordKey;
            
            // All three boxes share one handler, so editing any of them re-runs the whole
            // validation.
            ResetPasswordKeyTextBox.PropertyChanged += TextBoxOnPropertyChanged;
            NewPassword1TextBox.PropertyChanged += TextBoxOnPropertyChanged;
            NewPassword2TextBox.PropertyChanged += TextBoxOnPropertyChanged;

            // Enter handling is attached only when a box exposes its underlying TextBox.
            if (ResetPasswordKeyTextBox.TextBox != null)
            {
                ResetPasswordKeyTextBox.TextBox.KeyPress += TextBoxOnKeyPress;
            }
            
            if (NewPassword1TextBox.TextBox != null)
            {
                NewPassword1TextBox.TextBox.KeyPress += TextBoxOnKeyPress;
            }
            
            if (NewPassword2TextBox.TextBox != null)
            {
                NewPassword2TextBox.TextBox.KeyPress += TextBoxOnKeyPress;
            }
            
            ResetAccountButton.MouseClick += (_, _) => Reset();
            CloseButton.MouseClick += (_, _) => Scene.LoginWindow.Show();
            RequestResetPasswordKeyLabel.MouseEnter += (_, _) => RequestResetPasswordKeyLabel.FontColour = Color.Yellow;
            RequestResetPasswordKeyLabel.MouseLeave += (_, _) => RequestResetPasswordKeyLabel.FontColour = Color.White;
            RequestResetPasswordKeyLabel.GotFocus += (_, _) => RequestResetPasswordKeyLabel.FontColour = Color.Red;
            // On losing focus, the colour returns to yellow if the mouse is still over the label,
            // and to white otherwise.
            RequestResetPasswordKeyLabel.LostFocus += (_, _) => RequestResetPasswordKeyLabel.FontColour = Manager.MouseControl == RequestResetPasswordKeyLabel ? Color.Yellow : Color.White;
            RequestResetPasswordKeyLabel.MouseClick += RequestResetPasswordKeyLabelOnMouseClick;

            ResetPasswordKeyTextBox.SetFocus();

            AutoSetClientWidth(15, 300);
            AutoSetClientHeight();

            // With every box empty, all borders start gray and the button starts disabled.
            UpdateUI();
        }

        public override void Show()
        {
            base.Show();
            
            ResetPasswordKeyTextBox.SetFocus();
        }
        
        public void Clear()
        {
            ResetPasswordKeyTextBox.Text = string.Empty;
            NewPassword1TextBox.Text = string.Empty;
            NewPassword2TextBox.Text = string.Empty;
            
            Hide();
        }
        
        public void UpdateUI()
        {
            // The key only needs to be non-empty. Password 1 must also match
            // Globals.PasswordRegex. Password 2 is valid only when password 1 is valid and the two
            // strings are equal. So two identical entries that fail the regex are both invalid.
            ResetPasswordKeyValid = !string.IsNullOrEmpty(ResetPasswordKeyTextBox.Text);
            NewPassword1Valid = !string.IsNullOrEmpty(NewPassword1TextBox.Text) && Globals.PasswordRegex.IsMatch(NewPassword1TextBox.Text);
            NewPassword2Valid = NewPassword1Valid && NewPassword1TextBox.Text == NewPassword2TextBox.Text;

            // The key's border is never red, because the only check on it is that it is non-empty.
            ResetPasswordKeyTextBox.BorderColour = string.IsNullOrEmpty(ResetPasswordKeyTextBox.Text) ? Color.Gray : Color.Green;

            NewPassword1TextBox.BorderColour = string.IsNullOrEmpty(NewPassword1TextBox.Text) ? Color.Gray : NewPassword1Valid ? Color.Green : Color.Red;
            NewPassword2TextBox.BorderColour = string.IsNullOrEmpty(NewPassword2TextBox.Text) ? Color.Gray : NewPassword2Valid ? Color.Green : Color.Red;
            
            ResetAccountButton.IsEnabled = CanReset;
        }
        
        public void Reset()
        {
            // Set before sending so the UpdateUI that follows disables the button. CanReset then
            // stays false, which also blocks a second submission through Enter.
            ResetAttempted = true;
            
            Scene.Envir.Enqueue(new Shared.Network.Game.ResetPassword
            {
                ResetKey = ResetPasswordKeyTextBox.Text,
                NewPassword = NewPassword1TextBox.Text,
            });

            UpdateUI();
        }
        
        private void TextBoxOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DXControl.Text))
            {
                return;
            }

            UpdateUI();
        }

        /// <summary>
        /// Only Enter is handled, and it is marked handled. Focus goes to the first invalid field
        /// in form order, and a reset is sent only when nothing is invalid and no attempt has been
        /// made yet.
        /// </summary>
        private void TextBoxOnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != (char)Keys.Enter)
            {
                return;
            }

            e.Handled = true;

            if (!ResetPasswordKeyValid)
            {
                ResetPasswordKeyTextBox.SetFocus();
                return;
            }

            if (!NewPassword1Valid)
            {
                NewPassword1TextBox.SetFocus();
                return;
            }

            if (!NewPassword2Valid)
            {
                NewPassword2TextBox.SetFocus();
                return;
            }

            if (CanReset)
            {
                Reset();
            }
        }

        /// <summary>
        /// Hides this form, then shows the scene's window for requesting a reset key.
        /// </summary>
        private void RequestResetPasswordKeyLabelOnMouseClick(object sender, MouseEventArgs e)
        {
            Hide();
            Scene.ResetPasswordKeyRequestWindow.Show();
        }
    }
}
