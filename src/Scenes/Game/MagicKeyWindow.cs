/*
 * A modal-style picker that binds one learned spell to one of 24 keys. Buttons 0–11 are F1–F12,
 * and buttons 12–23 form a second row for Ctrl+F1–F12 built by copying the first. The caller sets
 * Magic and then calls Show. Setting Magic loads the spell's current key into SelectedKey, and
 * each SelectedKey change re-highlights the matching button. Confirm or Clear writes the key onto
 * the UserMagic, sends a MagicKeyBind message, refreshes MagicBarWindow and hides the window.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared.Enums;
using Shared.Network.Game;
using System.Linq;
using System.Windows.Forms;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class MagicKeyWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public UserMagic Magic
        {
            get => _Magic;
            set => SetProperty(ref _Magic, value);
        }
        private UserMagic _Magic;

        public int SelectedKey
        {
            get => _SelectedKey;
            set => SetProperty(ref _SelectedKey, value);
        }
        /// <summary>
        /// A value of -1 means no key is chosen; it is also the key value sent to unbind.
        /// </summary>
        private int _SelectedKey = -1;

        public DXImageControl MagicIcon;
        public DXButtonControl ClearButton, ConfirmButton;
        /// <summary>
        /// The array index equals the key number sent to the server and used by the hotbar.
        /// </summary>
        public DXButtonControl[] KeyButtons = new DXButtonControl[24];

        public MagicKeyWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            Title.TranslationKey = LanguageKey.SelectButton;
            Footer.IsVisible = false;
            IsVisible = false;

            int width = 40;
            int height = 40;

            MagicIcon = new DXImageControl(ClientArea)
            {
                X = 15,
                Width = 45,
                Height = 45,

                Y = 15 + height + 5,
                YPivot = 0.5f,

                Library = Scene.Envir.GetLibrary(DXImageFile.WHH_BagButtons),
            };
            MagicIcon.MouseEnter += (a, b) =>
            {
                Scene.MouseMagic = Magic.Info;
            };
            MagicIcon.MouseLeave += (a, b) =>
            {
                Scene.MouseMagic = null;
            };

            for (int i = 0; i < 12; i++)
            {
                KeyButtons[i] = new DXButtonControl(ClientArea)
                {
                    X = 80 + i * (width + 5) + (i / 4 * 5),
                    Y = 15,
                    Width = width,
                    Height = height,
                    Text = $"F{i + 1}",

                    Index = 14,
                    Slice = new DXSlice(10),

                    Label = { TextXPercent = 0.5f, TextXPivot = 0.5f, TextYPercent = 0.5f, TextYPivot = 0.5f },
                };

                int keyIndex = i;
                KeyButtons[i].MouseClick += (a, b) =>
                {
                    SelectedKey = keyIndex;
                };
            }

            for (int i = 0; i < 12; i++)
            {
                var copyButton = new DXButtonControl(ClientArea);
                // The copy takes its position and look from the matching F-key button; only Y and
                // Text are then changed to place it one row lower.
                copyButton.CopyFrom(KeyButtons[i]);
                copyButton.Y = KeyButtons[i].Area.Bottom + 5;
                copyButton.Text = $"Ctrl\nF{i + 1}";
                KeyButtons[i + 12] = copyButton;

                int keyIndex = i + 12;
                KeyButtons[i + 12].MouseClick += (a, b) =>
                {
                    SelectedKey = keyIndex;
                };
            }

            ConfirmButton = new DXButtonControl(ClientArea)
            {
                X = -15,
                XPercent = 1,
                XPivot = 1,

                Y = KeyButtons[23].Area.Bottom + 10,
                Width = 130,
                Height = 30,

                LabelTranslationKey = LanguageKey.Confirm
            };
            ConfirmButton.MouseClick += (a, b) =>
            {
                if (Magic?.Info == null) return;

                // Confirming with no key chosen sends key -1, which works like Clear.
                Magic.Key = SelectedKey;
                Scene.Envir.Enqueue(new MagicKeyBind { MagicType = Magic.Info.Type, Key = SelectedKey });

                // The hotbar is refreshed at once so the new binding shows before the next frame.
                Scene.MagicBarWindow.UpdateDisplay();
                Hide();
            };

            ClearButton = new DXButtonControl(ClientArea)
            {
                X = 80,
                Y = ConfirmButton.Y,
                Width = width * 2 + 5,
                Height = 30,

                LabelTranslationKey = LanguageKey.ClearButton,
                Index = 14,
                Slice = new DXSlice(10),

                Label = { TextXPercent = 0.5f, TextXPivot = 0.5f, TextYPercent = 0.5f, TextYPivot = 0.5f },
            };
            ClearButton.MouseClick += (a, b) =>
            {
                SelectedKey = -1;
                // Clear removes only this spell's binding, sending one unbind message if it was
                // bound.
                foreach (UserMagic magic in Scene.Magics.Where(m => m == Magic && m.Info != null && m.Key >= 0))
                {
                    magic.Key = -1;
                    Scene.Envir.Enqueue(new MagicKeyBind { MagicType = magic.Info.Type, Key = -1 });
                }

                // The open spell's local key is cleared even if the loop above did not match it.
                if (Magic != null)
                {
                    Magic.Key = -1;
                }

                Scene.MagicBarWindow.UpdateDisplay();
                Hide();
            };

            AutoSetClientWidth(15, 0);
            AutoSetClientHeight(15, 0);
        }

        public override void OnKeyPress(KeyPressEventArgs e)
        {
            // Enter confirms the current choice as though Confirm had been clicked.
            if (e.KeyChar == '\r')
            {
                ConfirmButton?.InvokeMouseClick();
                e.Handled = true;
            }

            if (!e.Handled)
            {
                base.OnKeyPress(e);
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Magic):
                    MagicIcon.Index = (int)Magic.Info.Type;
                    // Setting SelectedKey raises its own property change, which runs the highlight
                    // branch below.
                    SelectedKey = Magic.Key;
                    break;
                case nameof(SelectedKey):
                    // Every button is reset to the normal frame (14) and only the chosen one gets
                    // frame 15. A key outside 0–23, such as -1, leaves none highlighted.
                    foreach (DXButtonControl button in KeyButtons)
                    {
                        button.Index = 14;
                    }

                    if (SelectedKey >= 0 && SelectedKey < 24)
                    {
                        KeyButtons[SelectedKey].Index = 15;
                    }
                    break;
            }
        }
    }
}
