/*
 * Renders one chat message as a line in a chat list box, wrapping the text and growing the line's
 * height to fit. Assigning Item raises a property change that calls UpdateDisplay, which sets the
 * wrap width, then the colours and text from the message type, then the height. Mouse wheel input
 * goes to the parent list box's scrollbar. Clicking a line that has a sender opens a private chat,
 * or with Alt and the middle button, queues a GoTo chat command.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Generic over the message type so that it matches a DXListBoxControl of that same type; the
    /// parent passed to the constructor must be one.
    /// </summary>
    public class ChatListBoxItemControl<T> : DXLabelControl, IDXListBoxItem<T> where T : ChatMessage
    {
        #region Properties

        public GameScene Scene { get; }
        public DXListBoxControl<T> ParentListBox { get; }

        public T Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }
        private T _item;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
        private bool _selected;

        public bool CanUpdateColour { get; set; } = true;

        #endregion

        public ChatListBoxItemControl(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            // The cast throws InvalidCastException if parent is not a DXListBoxControl<T>.
            // ParentListBox is then used for wrap width and wheel scrolling.
            ParentListBox = (DXListBoxControl<T>)parent;

            // Full parent width minus 20, starting 2 pixels in. 20 is also the minimum line height
            // kept by UpdateItemHeight.
            WidthPercent = 1;
            Width = -20;
            X = 2;
            Height = 20;

            // Text is anchored top-left, so wrapped lines grow downward from the top of the line.
            TextYPivot = 0;
            TextYPercent = 0;
            TextXPercent = 0;
            TextXPivot = 0;
        }

        /// <summary>
        /// Wrap width follows the list's visible width less 28 pixels, with 400 used when there is
        /// no parent list box and 80 as a floor. A 300 wide list wraps at 272, and a 90 wide one at
        /// 80.
        /// </summary>
        private void ApplyChatLayout()
        {
            float viewportWidth = ParentListBox?.Area.Width ?? 400f;
            float wrapWidth = Math.Max(80f, viewportWidth - 28f);

            MaxWidth = wrapWidth;
            WidthPercent = 1;
            Width = -20;
        }

        private void UpdateItemHeight()
        {
            // The line is at least 20 pixels tall, otherwise the measured text height plus 4: an
            // auto height of 14 gives 20, and 40 gives 44. It is called after Text is set so it
            // measures the new text.
            Height = Math.Max(20f, GetAutoHeight() + 4f);
        }

        /// <summary>
        /// The line claims wheel input and forwards it, so scrolling over any line scrolls the
        /// whole list.
        /// </summary>
        public override bool HasMouseWheel() => true;
        public override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            ParentListBox.ScrollBar.DoMouseWheel(e);
        }

        public void UpdateDisplay()
        {
            ApplyChatLayout();

            // A null item blanks the line, clears its hint and resets it to the minimum height.
            if (Item == null)
            {
                base.Hint = string.Empty;
                Text = string.Empty;
                Height = 20;
                return;
            }

            // Any type not listed here (map, global, combat and gain lines) shows as a normal line.
            switch (Item.Type)
            {
                case MessageType.Normal:
                default:
                    BackColour = Color.White;
                    FontColour = Color.Black;
                    // Lines start with the message time in long time format. The sender and ": "
                    // are prefixed only when a sender is set.
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + ": " + Item.Message);
                    break;
                case MessageType.Hint:
                    BackColour = Color.Yellow;
                    FontColour = Color.Black;
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + ": " + Item.Message);
                    break;
                case MessageType.Announcement:
                    BackColour = Color.White;
                    FontColour = Color.Brown;
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + ": " + Item.Message);
                    break;
                case MessageType.WhisperIn:
                    BackColour = Color.White;
                    FontColour = Color.DarkGreen;
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + ": " + Item.Message);
                    break;
                case MessageType.WhisperOut:
                    BackColour = Color.White;
                    FontColour = Color.DarkBlue;
                    // Outgoing whispers put "=> " after the sender in place of ": ".
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + "=> " + Item.Message);
                    break;
                // The mentor, system, cross, guild, guide and relationship cases below show the
                // message without its sender, even when one is set.
                case MessageType.wMentor:
                    BackColour = Color.White;
                    FontColour = Color.DeepSkyBlue;
                    Text = $"[{Item.DateTime:T}] - " + Item.Message;
                    break;
                case MessageType.Group:
                    BackColour = Color.GreenYellow;
                    FontColour = Color.Black;
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + ": " + Item.Message);
                    break;
                case MessageType.System:
                    BackColour = Color.Red;
                    FontColour = Color.White;
                    Text = $"[{Item.DateTime:T}] - " + Item.Message;
                    break;
                case MessageType.Cross:
                    BackColour = Color.White;
                    FontColour = Color.Red;
                    Text = $"[{Item.DateTime:T}] - " + Item.Message;
                    break;
                case MessageType.Guild:
                case MessageType.Guide:
                case MessageType.Relationship:
                    BackColour = Color.White;
                    FontColour = Color.DarkGreen;
                    Text = $"[{Item.DateTime:T}] - " + Item.Message;
                    break;
                case MessageType.Shout:
                    BackColour = Color.Blue;
                    FontColour = Color.White;
                    Text = $"[{Item.DateTime:T}] - " + (string.IsNullOrEmpty(Item.Sender) ? Item.Message : Item.Sender + ": " + Item.Message);
                    break;
            }

            UpdateItemHeight();
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Only lines with a sender react to clicks, since both actions need the sender's name.
            if (Item == null || string.IsNullOrEmpty(Item.Sender)) return;

            switch (e.Button)
            {
                case MouseButtons.Left:
                    Scene.ChatTabControl.OpenPM(Item.Sender);
                    break;
                // A middle click acts only while Alt is held. It queues a Chat packet whose
                // message is a GoTo command naming the sender.
                case MouseButtons.Middle:
                    if (Manager.Alt)
                        Scene.Envir.Enqueue(new Chat { Message = "@GoTo " + Item.Sender });
                    break;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // Only an Item change rebuilds the line; this switch does nothing for Selected or
                // other property changes.
                case nameof(Item):
                    UpdateDisplay();
                    break;
            }
        }
    }
}
