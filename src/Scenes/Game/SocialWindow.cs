/*
 * Builds the social window: friends, block list and mentor tabs, plus a toggle for accepting
 * friend requests. Every button only enqueues a network message. No handler here edits Friends,
 * Blocked, Apprentices, AllowFriend or MentorName directly. UpdateDisplay and UpdateMentorDisplay
 * derive button labels, icons and visibility from whatever those members hold when called. Each
 * remove or dismiss button is enabled only while its list has a selected entry.
 */
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class SocialWindow : DXWindowControl
    {
        public GameScene Scene { get; }
        /// <summary>
        /// Treated as having no mentor when empty or whitespace.
        /// </summary>
        public string MentorName { get; set; } = string.Empty;

        public DXTabControl TabControl { get; set; }
        public DXTabPageControl FriendsTab { get; set; }
        public DXTabPageControl BlockTab { get; set; }
        public DXTabPageControl MentorTab { get; set; }

        public DXButtonControl AddFriendButton { get; set; }
        public DXButtonControl RemoveFriendButton { get; set; }
        public DXButtonControl SwitchButton { get; set; }

        public DXButtonControl AddBlockButton { get; set; }
        public DXButtonControl RemoveBlockButton { get; set; }

        public DXButtonControl OfferMentorButton { get; set; }
        public DXButtonControl LeaveMentorButton { get; set; }
        public DXButtonControl DismissApprenticeButton { get; set; }
        public DXLabelControl MentorNameLabel { get; set; }

        /// <summary>
        /// Drives the toggle's label and icon in UpdateDisplay. A click on SwitchButton sends the
        /// opposite of this value.
        /// </summary>
        public bool AllowFriend { get; set; }

        public DXListBoxControl<FriendInfo> Friends { get; set; }
        public DXListBoxControl<string> Blocked { get; set; }

        public DXListBoxControl<string> Apprentices { get; set; }

        public SocialWindow(GameScene scene)
            : base(scene)
        {
            Scene = scene;

            IsVisible = false;
            Footer.IsVisible = false;

            Title.TranslationKey = LanguageKey.Social;

            TabControl = new DXTabControl(ClientArea)
            {
                Location = new System.Drawing.Point(10, 10),
                Width = 300,
                Height = 332,
            };

            // Index 191 and the Deny parameter match AllowFriend's default of false, the same pair
            // UpdateDisplay picks for false.
            SwitchButton = new DXButtonControl(ClientArea)
            {
                Location = new System.Drawing.Point(-10, 10),
                XPercent = 1,
                XPivot = 1,
                Index = 191,
                TranslationKey = LanguageKey.AcceptFriendsButton,
                TranslationParameters = [scene.Envir.Language[LanguageKey.Deny]]
            };

            FriendsTab = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.Friends
            };

            AddFriendButton = new DXButtonControl(FriendsTab)
            {
                Location = new System.Drawing.Point(10, 10),
                Width = 100,
                Height = 25,
                LabelTranslationKey = LanguageKey.Add,
                Index = 13,
                Slice = new(10),
            };

            // Starts disabled and is enabled by the Friends selection handler.
            RemoveFriendButton = new DXButtonControl(FriendsTab)
            {
                Location = new System.Drawing.Point(-10, 10),
                XPercent = 1,
                XPivot = 1,
                Width = 100,
                Height = 25,
                LabelTranslationKey = LanguageKey.Remove,
                Index = 13,
                Slice = new(10),
                IsEnabled = false,
            };

            // Each friend row is a SocialListItem.
            Friends = new DXListBoxControl<FriendInfo>(FriendsTab, p => new SocialListItem(p, scene))
            {
                Location = new System.Drawing.Point(10, (int)RemoveFriendButton.Area.Bottom + 10),
                Width = 280,
                Height = 250,
                CanSelect = true,
                FullItemWidth = true,
            };

            BlockTab = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.BlockList,
            };

            AddBlockButton = new DXButtonControl(BlockTab);
            // The block tab's buttons copy the friend tab's buttons rather than repeating their
            // setup.
            AddBlockButton.CopyFrom(AddFriendButton);

            RemoveBlockButton = new DXButtonControl(BlockTab);
            RemoveBlockButton.CopyFrom(RemoveFriendButton);

            Blocked = new DXListBoxControl<string>(BlockTab)
            {
                Location = new System.Drawing.Point(10, (int)RemoveBlockButton.Area.Bottom + 10),
                Width = 280,
                Height = 250,
                CanSelect = true,
                FullItemWidth = true,
            };

            // Mentor Tab
            MentorTab = new DXTabPageControl(TabControl);
            // The mentor tab and its controls use literal English text rather than translation
            // keys.
            MentorTab.TabButton.Label.Text = "Mentor";

            MentorNameLabel = new DXLabelControl(MentorTab)
            {
                Location = new System.Drawing.Point(10, 10),
                Width = 280,
                Height = 20,
                Text = "Mentor: None",
            };

            OfferMentorButton = new DXButtonControl(MentorTab)
            {
                Location = new System.Drawing.Point(10, (int)MentorNameLabel.Area.Bottom + 10),
                Width = 130,
                Height = 25,
                Label = { Text = "Offer Mentor" },
                Index = 13,
                Slice = new DXLibrary.Envir.DXSlice(10),
            };

            // Hidden until UpdateMentorDisplay finds a mentor name.
            LeaveMentorButton = new DXButtonControl(MentorTab)
            {
                Location = new System.Drawing.Point(-10, (int)MentorNameLabel.Area.Bottom + 10),
                XPercent = 1,
                XPivot = 1,
                Width = 130,
                Height = 25,
                Label = { Text = "Leave Mentor" },
                Index = 13,
                Slice = new DXLibrary.Envir.DXSlice(10),
                IsVisible = false,
            };

            // Stays disabled until an apprentice is selected.
            DismissApprenticeButton = new DXButtonControl(MentorTab)
            {
                Location = new System.Drawing.Point(10, (int)OfferMentorButton.Area.Bottom + 10),
                Width = 130,
                Height = 25,
                Label = { Text = "Dismiss" },
                Index = 13,
                Slice = new DXLibrary.Envir.DXSlice(10),
                IsEnabled = false,
            };

            Apprentices = new DXListBoxControl<string>(MentorTab)
            {
                Location = new System.Drawing.Point(10, (int)DismissApprenticeButton.Area.Bottom + 10),
                Width = 280,
                Height = 200,
                CanSelect = true,
                FullItemWidth = true,
            };

            // Only asks for the flip. The button's look changes once AllowFriend holds the new
            // value and UpdateDisplay runs.
            SwitchButton.MouseClick += (a, b) => { scene.Envir.Enqueue(new FriendSwitch { Allowed = !AllowFriend }); };

            // The selection handlers react only to SelectedItem changes and ignore other property
            // notifications.
            Blocked.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(Blocked.SelectedItem))
                    return;

                RemoveBlockButton.IsEnabled = Blocked.SelectedItem != null;
            };

            Friends.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(Friends.SelectedItem))
                    return;

                RemoveFriendButton.IsEnabled = Friends.SelectedItem != null;
            };

            // Each click opens a new input box. Confirming sends the typed text as given and
            // disposes the box.
            AddFriendButton.MouseClick += (a, b) =>
            {
                DXTextInputWindow box = new(Scene, LanguageKey.InviteFriend, LanguageKey.CharacterName);
                box.ConfirmButton.MouseClick += (c, e) =>
                {
                    scene.Envir.Enqueue(new FriendInvite { Name = box.InputBox.Text });
                    box.Dispose();
                };
            };
            // The null check means a click with no selection sends nothing.
            RemoveFriendButton.MouseClick += (a, b) =>
            {
                if (Friends.SelectedItem != null)
                    scene.Envir.Enqueue(new FriendRemove { Name = Friends.SelectedItem.Name });
            };


            AddBlockButton.MouseClick += (a, b) =>
            {
                DXTextInputWindow box = new(Scene, LanguageKey.BlockList, LanguageKey.CharacterName);
                box.ConfirmButton.MouseClick += (c, e) =>
                {
                    scene.Envir.Enqueue(new BlockAdd { Name = box.InputBox.Text });
                    box.Dispose();
                };
            };
            RemoveBlockButton.MouseClick += (a, b) =>
            {
                if (Blocked.SelectedItem != null)
                    scene.Envir.Enqueue(new BlockRemove { Name = Blocked.SelectedItem });
            };

            Apprentices.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName != nameof(Apprentices.SelectedItem))
                    return;

                DismissApprenticeButton.IsEnabled = Apprentices.SelectedItem != null;
            };

            OfferMentorButton.MouseClick += (a, b) =>
            {
                // Reuses the friend-invite prompt keys, then overrides the title with literal
                // text.
                DXTextInputWindow box = new(Scene, LanguageKey.InviteFriend, LanguageKey.CharacterName);
                box.Title.Text = "Mentor Invite";
                box.ConfirmButton.MouseClick += (c, e) =>
                {
                    scene.Envir.Enqueue(new MentorInvite { Name = box.InputBox.Text });
                    box.Dispose();
                };
            };
            LeaveMentorButton.MouseClick += (a, b) =>
            {
                // Sends a leave request with no name and no confirmation step.
                scene.Envir.Enqueue(new MentorLeave());
            };
            DismissApprenticeButton.MouseClick += (a, b) =>
            {
                if (Apprentices.SelectedItem != null)
                    scene.Envir.Enqueue(new MentorDismiss { Name = Apprentices.SelectedItem });
            };

            AutoSetClientWidth(10, 0);
            AutoSetClientHeight(10, 0);
        }

        public void UpdateDisplay()
        {
            // True shows the Allow parameter and index 190; false shows Deny and index 191.
            SwitchButton.TranslationParameters = [AllowFriend ? Scene.Envir.Language[LanguageKey.Allow] : Scene.Envir.Language[LanguageKey.Deny]];
            SwitchButton.Index = AllowFriend ? 190 : 191;

            // The add button disappears once the list holds 25 friends; for example, 24 friends
            // keeps it visible.
            AddFriendButton.IsVisible = Friends.Count < 25;

            // Refreshing the friends area also refreshes the mentor tab.
            UpdateMentorDisplay();
        }

        public void UpdateMentorDisplay()
        {
            bool hasMentor = !string.IsNullOrWhiteSpace(MentorName);
            MentorNameLabel.Text = hasMentor ? $"Mentor: {MentorName}" : "Mentor: None";
            LeaveMentorButton.IsVisible = hasMentor;
            // Offering is possible only with no mentor and fewer than 5 apprentices. For example,
            // 5 apprentices hide the button even without a mentor.
            OfferMentorButton.IsVisible = !hasMentor && Apprentices.Count < 5;
        }
    }
}
