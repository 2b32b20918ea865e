/*
 * Shows one chat tab whose list accepts only the message types its ChatSettings enable. AddChat
 * filters each message by type, trims old lines, appends the new one and keeps the view pinned to
 * the bottom if it was already there. It also raises the notify icon on the tab button when the
 * page is hidden. OnPropertyChanged clears that icon once the page becomes visible, and after a
 * resize it asks every chat line control to recompute its display.
 */
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using System.Drawing;
using System.Linq;

namespace Game.Scenes.Game
{
    public class ChatTabPageControl : DXTabPageControl
    {
        #region Properties
        /// <summary>
        /// Filter flags read on every AddChat call; the constructor also takes the tab title from
        /// their Name.
        /// </summary>
        public ChatSettings Settings { get; }
        public GameScene Scene { get; }

        #region ChatList

        public DXListBoxControl<ChatMessage> ChatList { get; set; }
        #endregion

        #region NotifyIcon

        public DXImageControl NotifyIcon { get; set; }
        #endregion

        #endregion
        public ChatTabPageControl(DXTabControl tabControl, ChatSettings settings, GameScene scene) : base(tabControl)
        {
            Settings = settings;
            Scene = scene;

            Text = settings.Name;
            PassThrough = true;
            BorderColour = Color.Black;
            BackColour = Color.FromArgb(100, Color.Black);
            // Width 0 with WidthPercent 1 fills the page width. Y 2 with Height -4 plus
            // HeightPercent 1 leaves a 2-pixel margin above and below, so a 200-high page gives a
            // 196-high list.
            ChatList = new DXListBoxControl<ChatMessage>(this, p => new ChatListBoxItemControl<ChatMessage>(p, Scene))
            {
                X = 0,
                Width = 0,
                WidthPercent = 1,
                Y = 2,
                Height = -4,
                HeightPercent = 1,
                BorderColour = Color.Empty,
                CanSelect = false,
                PassThrough = true
            };

            ChatList.ScrollBar.BorderColour = Color.Empty;

            // Parented to the tab button rather than the page, so it can show on the button while
            // this page is hidden. XPercent and XPivot of 1 line its right edge up with the
            // button's right edge.
            NotifyIcon = new DXImageControl(TabButton)
            {
                XPercent = 1,
                XPivot = 1,
                Index = 73,
                IsVisible = false,
                IsInteractable = false
            };
        }

        public void AddChat(ChatMessage message)
        {
            // Each type is checked against its own settings flag. Map and Shout share Map, both
            // whisper directions share Whisper, and Experience and GoldChanges share Experience.
            // Announcement always passes, and any type not listed is dropped.
            switch (message.Type)
            {
                case MessageType.Normal:
                    if (!Settings.Normal)
                        return;
                    break;
                case MessageType.Map:
                case MessageType.Shout:
                    if (!Settings.Map)
                        return;
                    break;
                case MessageType.Global:
                    if (!Settings.Global)
                        return;
                    break;
                case MessageType.WhisperIn:
                case MessageType.WhisperOut:
                    if (!Settings.Whisper)
                        return;
                    break;
                case MessageType.Group:
                    if (!Settings.Group)
                        return;
                    break;
                case MessageType.Guild:
                    if (!Settings.Guild)
                        return;
                    break;
                case MessageType.System:
                    if (!Settings.System)
                        return;
                    break;
                case MessageType.Hint:
                    if (!Settings.Hint)
                        return;
                    break;
                case MessageType.Announcement:
                    break;
                case MessageType.Combat:
                    if (!Settings.Battle)
                        return;
                    break;
                case MessageType.ItemGain:
                    if (!Settings.ItemGain)
                        return;
                    break;
                case MessageType.Experience:
                case MessageType.GoldChanges:
                    if (!Settings.Experience)
                        return;
                    break;
                default:
                    return;
            }

            // Measured before adding, so the view follows new lines only if it was already at the
            // end. For example, Value 80 + VisibleValue 20 >= MaxValue 100 is true, while Value 50
            // leaves the view where the reader put it.
            bool scroll = ChatList.ScrollBar.Value + ChatList.ScrollBar.VisibleValue >= ChatList.ScrollBar.MaxValue;

            // Without PreserveChat, the oldest lines are removed from the front until the count is
            // no more than 100, before the new line is appended.
            while (!Settings.PreserveChat && ChatList.Count > 100)
            {
                ChatList.ItemsList.RemoveAt(0);
            }

            ChatList.AddItem(message);

            if (scroll)
                ChatList.ScrollBar.Value = ChatList.ScrollBar.MaxValue;

            // Only a hidden page with Notify enabled flags unseen chat; OnPropertyChanged clears
            // the flag when the page is shown.
            if (!IsVisible && Settings.Notify)
                NotifyIcon.IsVisible = true;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsVisible))
            {
                // NotifyIcon can still be null here, because properties assigned in the
                // constructor raise changes before it is created.
                if (IsVisible && NotifyIcon != null)
                {
                    NotifyIcon.IsVisible = false;
                }
            }

            if (propertyName == nameof(Width) || propertyName == nameof(Height))
            {
                // Same null guard as above for ChatList. On a size change each line control
                // re-runs UpdateDisplay against the new size.
                if (ChatList != null)
                {
                    foreach (var control in ChatList.Children.OfType<ChatListBoxItemControl<ChatMessage>>())
                    {
                        control.UpdateDisplay();
                    }
                }
            }
        }
    }
}
