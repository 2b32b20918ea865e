/*
 * Shows one key-binding row in the key bind list: a label for the action's localized name and two
 * boxes, one for each of the action's two key combinations. Clicking a box sets Mode to 1 or 2,
 * which puts that slot into editing. OnKeyDown then writes the pressed key and the current
 * Ctrl/Alt/Shift state into the matching slot through SetKey and SetModifier. UpdateDisplay
 * redraws after every change. Any change to Item or Selected sets Mode back to 0, which ends
 * editing.
 */
using DXLibrary.Controls;
using Game.Envir;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes
{
    /// <summary>
    /// List row bound to a KeyBindInfo. It keeps its own editing state in Mode: 0 means idle, 1
    /// means the first combination is being edited, and 2 means the second.
    /// </summary>
    public class KeyBindListItem : DXControl, IDXListBoxItem<KeyBindInfo>
    {
        public GEnvir Envir { get; }

        #region IDXListBoxItem

        public KeyBindInfo Item
        {
            get { return _Item; }
            set { SetProperty(ref _Item, value, nameof(Item)); }
        }
        private KeyBindInfo _Item;

        /// <summary>
        /// Setting this does not change the visuals, but it does end any edit in progress through
        /// OnPropertyChanged.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set { SetProperty(ref _Selected, value, nameof(Selected)); }
        }
        private bool _Selected;

        #endregion

        public DXLabelControl ActionLabel;
        public DXLabelControl Key1Label, Key2Label;

        /// <summary>
        /// OnKeyDown ignores input while this is 0. SetKey and SetModifier only write when it is 1
        /// or 2.
        /// </summary>
        public int Mode { get; set; }

        public bool CanUpdateColour { get; set; } = true;

        public KeyBindListItem(DXControl parent, GEnvir envir) : base(parent)
        {
            Envir = envir;

            Height = 30;

            ActionLabel = new DXLabelControl(this)
            {
                X = 10,
                Height = 25,
                IsInteractable = false,
                FontColour = Color.Cornsilk,
                YPivot = 0.5F,
                YPercent = 0.5F,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F
            };

            Key1Label = new DXLabelControl(this)
            {
                X = 180,
                Height = 25,
                Width = 140,
                FontColour = Color.White,
                YPivot = 0.5F,
                YPercent = 0.5F,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                BorderColour = Color.Gray,
                BackColour = Color.Black,
                TextXPercent = 0.5F,
                TextXPivot = 0.5F
            };

            Key2Label = new DXLabelControl(this);
            // The second key box copies every style of the first and is then placed 20 to the
            // right of it.
            Key2Label.CopyFrom(Key1Label);
            Key2Label.X = Key1Label.Area.Right + 20;

            // Each box is ignored while no Item is bound. Clicking one starts editing that slot
            // and gives it a lime border.
            Key1Label.MouseClick += (o, e) =>
            {
                if (Item == null) return;

                InvokeMouseClick();

                Mode = 1;
                UpdateDisplay();
            };
            Key2Label.MouseClick += (o, e) =>
            {
                if (Item == null) return;

                InvokeMouseClick();

                Mode = 2;
                UpdateDisplay();
            };
        }

        /// <summary>
        /// Shows the action name and both combinations, built in the fixed order Ctrl, Alt, Shift,
        /// key and joined with " + ". For example, Control1 and Shift1 with Key1 = F give "Ctrl +
        /// Shift + F". A modifier with no key gives just "Alt", and nothing set gives an empty box.
        /// A combination is drawn white when it matches the action's default and lime when it
        /// differs.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Item == null)
            {
                ActionLabel.Text = string.Empty;
                Key1Label.Text = string.Empty;
                Key2Label.Text = string.Empty;
                return;
            }

            Key1Label.BorderColour = Mode == 1 ? Color.Lime : Color.Gray;
            Key2Label.BorderColour = Mode == 2 ? Color.Lime : Color.Gray;

            ActionLabel.Text = Envir.Language.GetEnumDescription(Item.Action);


            // The defaults come from a new KeyBindInfo for the same action after Reset, so they
            // can be compared field by field.
            KeyBindInfo def = new KeyBindInfo() { Action = Item.Action };
            def.Reset();

            string k1 = string.Empty;
            if (Item.Control1) k1 += "Ctrl";
            if (Item.Alt1) k1 += string.IsNullOrEmpty(k1) ? "Alt" : " + Alt";
            if (Item.Shift1) k1 += string.IsNullOrEmpty(k1) ? "Shift" : " + Shift";
            // The separator is added only when a modifier came before, so a key with no modifiers
            // shows alone, such as "F5".
            if (Item.Key1 != Keys.None) k1 += (string.IsNullOrEmpty(k1) ? null : " + ") + Item.Key1.ToString();

            Key1Label.Text = k1;


            // All four fields must match the default for white text. Any single difference shows
            // lime.
            if (def.Alt1 == Item.Alt1 && def.Control1 == Item.Control1 && def.Shift1 == Item.Shift1 && def.Key1 == Item.Key1)
                Key1Label.FontColour = Color.White;
            else
                Key1Label.FontColour = Color.Lime;

            string k2 = string.Empty;
            if (Item.Control2) k2 += "Ctrl";
            if (Item.Alt2) k2 += string.IsNullOrEmpty(k2) ? "Alt" : " + Alt";
            if (Item.Shift2) k2 += string.IsNullOrEmpty(k2) ? "Shift" : " + Shift";
            if (Item.Key2 != Keys.None) k2 += (string.IsNullOrEmpty(k2) ? null : " + ") + Item.Key2.ToString();

            Key2Label.Text = k2;

            if (def.Alt2 == Item.Alt2 && def.Control2 == Item.Control2 && def.Shift2 == Item.Shift2 && def.Key2 == Item.Key2)
                Key2Label.FontColour = Color.White;
            else
                Key2Label.FontColour = Color.Lime;
        }

        /// <summary>
        /// Handles a key press while a slot is being edited. Most keys become the slot's key, and
        /// the modifiers are then read from the Manager at the moment of the press. The row is
        /// redrawn in every case, including ignored keys.
        /// </summary>
        public override void OnKeyDown(KeyEventArgs e)
        {
            if (Mode == 0) return;

            // The key is marked as handled before the base handler runs, while this row is
            // editing.
            e.Handled = true;

            base.OnKeyDown(e);

            bool changeMode = true;

            switch (e.KeyCode)
            {
                // Pressing a modifier by itself clears the key and keeps only the modifiers.
                // Holding Ctrl alone, for example, stores "Ctrl".
                case Keys.ShiftKey:
                case Keys.ControlKey:
                case Keys.Menu:
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                case Keys.LControlKey:
                case Keys.RControlKey:
                case Keys.LMenu:
                case Keys.RMenu:
                case Keys.Shift:
                case Keys.Alt:
                    SetKey(Keys.None); //Modifier only
                    break;

                // Mouse buttons, IME, media, browser and other special keys leave the binding
                // unchanged, and editing stays active.
                case Keys.Modifiers:
                case Keys.None:
                case Keys.LButton:
                case Keys.RButton:
                case Keys.Cancel:
                case Keys.MButton:
                case Keys.XButton1:
                case Keys.XButton2:
                case Keys.LineFeed:
                case Keys.Clear:
                case Keys.KanaMode:
                case Keys.JunjaMode:
                case Keys.FinalMode:
                case Keys.HanjaMode:
                case Keys.IMEConvert:
                case Keys.IMENonconvert:
                case Keys.IMEAccept:
                case Keys.IMEModeChange:
                case Keys.Select:
                case Keys.Print:
                case Keys.Execute:
                case Keys.PrintScreen:
                case Keys.Help:
                case Keys.LWin:
                case Keys.RWin:
                case Keys.Apps:
                case Keys.Sleep:
                case Keys.BrowserBack:
                case Keys.BrowserForward:
                case Keys.BrowserRefresh:
                case Keys.BrowserStop:
                case Keys.BrowserSearch:
                case Keys.BrowserFavorites:
                case Keys.BrowserHome:
                case Keys.VolumeMute:
                case Keys.VolumeDown:
                case Keys.VolumeUp:
                case Keys.MediaNextTrack:
                case Keys.MediaPreviousTrack:
                case Keys.MediaStop:
                case Keys.MediaPlayPause:
                case Keys.LaunchMail:
                case Keys.SelectMedia:
                case Keys.LaunchApplication1:
                case Keys.LaunchApplication2:
                case Keys.OemPipe:
                case Keys.ProcessKey:
                case Keys.Packet:
                case Keys.Attn:
                case Keys.Crsel:
                case Keys.Exsel:
                case Keys.EraseEof:
                case Keys.Play:
                case Keys.Zoom:
                case Keys.NoName:
                case Keys.Pa1:
                case Keys.OemClear:
                case Keys.KeyCode:
                case Keys.Control:
                    changeMode = false; //Ignore
                    break;

                // Escape sets the slot being edited back to the action's default combination and
                // ends editing. Every nonzero Mode other than 1 writes the second slot.
                case Keys.Escape: //Revert mode and don't update
                    KeyBindInfo def = new KeyBindInfo() { Action = Item.Action };
                    def.Reset();

                    if (Mode == 1)
                    {
                        Item.Control1 = def.Control1;
                        Item.Alt1 = def.Alt1;
                        Item.Shift1 = def.Shift1;
                        Item.Key1 = def.Key1;
                    }
                    else
                    {
                        Item.Control2 = def.Control2;
                        Item.Alt2 = def.Alt2;
                        Item.Shift2 = def.Shift2;
                        Item.Key2 = def.Key2;
                    }
                    Mode = 0;
                    changeMode = false;
                    break;

                // Number pad digits are stored as the top-row digit keys, so NumPad5 becomes D5.
                case Keys.NumPad0:
                    SetKey(Keys.D0);
                    break;

                case Keys.NumPad1:
                    SetKey(Keys.D1);
                    break;

                case Keys.NumPad2:
                    SetKey(Keys.D2);
                    break;

                case Keys.NumPad3:
                    SetKey(Keys.D3);
                    break;

                case Keys.NumPad4:
                    SetKey(Keys.D4);
                    break;

                case Keys.NumPad5:
                    SetKey(Keys.D5);
                    break;

                case Keys.NumPad6:
                    SetKey(Keys.D6);
                    break;

                case Keys.NumPad7:
                    SetKey(Keys.D7);
                    break;

                case Keys.NumPad8:
                    SetKey(Keys.D8);
                    break;

                case Keys.NumPad9:
                    SetKey(Keys.D9);
                    break;

                // Enter only ends editing. changeMode stays true, but with Mode at 0 the
                // SetModifier call below writes nothing.
                case Keys.Enter: //Revert mode, confirm
                    Mode = 0;
                    break;

                default:
                    SetKey(e.KeyCode);
                    break;
            }

            // This runs after SetKey, so a new key always takes the modifier state that was held
            // at the moment of the press.
            if (changeMode)
                SetModifier(Manager.Ctrl, Manager.Alt, Manager.Shift);


            UpdateDisplay();
        }
        /// <summary>
        /// Writes into the slot chosen by Mode. Any other Mode does nothing.
        /// </summary>
        public void SetKey(Keys key)
        {
            switch (Mode)
            {
                case 1:
                    Item.Key1 = key;
                    break;
                case 2:
                    Item.Key2 = key;
                    break;
            }
        }
        /// <summary>
        /// Replaces all three modifier flags of the slot chosen by Mode, so a modifier not held is
        /// cleared.
        /// </summary>
        public void SetModifier(bool ctrl, bool alt, bool shift)
        {
            switch (Mode)
            {
                case 1:
                    Item.Control1 = ctrl;
                    Item.Alt1 = alt;
                    Item.Shift1 = shift;
                    break;
                case 2:
                    Item.Control2 = ctrl;
                    Item.Alt2 = alt;
                    Item.Shift2 = shift;
                    break;
            }
        }

        #region IDXListBoxItem

        /// <summary>
        /// Binding a new Item or changing selection cancels any edit in progress and redraws the
        /// row.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(Item) || propertyName == nameof(Selected))
            {
                Mode = 0;
                UpdateDisplay();
            }
        }

        #endregion
    }
}
