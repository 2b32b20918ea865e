/*
 * Builds the party panel: a window with allow, leave and invite buttons, an auto-gain mode combo
 * box and a list of party members, where each member is drawn by a GroupMemberListItem row. Most
 * actions do not change local state: buttons, combo changes, row remove clicks and right-clicks
 * enqueue packets through Scene.Envir, and AllowGroup and the member list are only changed when
 * assigned from outside. Middle-clicking a row is the exception, because it sets the scene's
 * auto-move targets directly. Rows call back into Scene.GroupWindow.IsLeader, so the window's
 * Members list should be current before rows refresh. None of the members in this file calls
 * GroupWindow.UpdateDisplay, so it has to be called whenever AllowGroup or the member list
 * changes.
 */
using Game.Envir;
using Game.Scenes;
using System.Collections.Generic;
using DXLibrary.Controls;
using DXLibrary.Envir;
using System;
using System.Drawing;
using System.Linq;
using Shared.Network.Server;
using Shared.Enums;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    /// <summary>
    /// One row of the party member list. Assigning Item re-renders the row through
    /// OnPropertyChanged. A null Item keeps the old text and makes the click handlers return early.
    /// </summary>
    public class GroupMemberListItem : DXControl, IDXListBoxItem<GroupMember>
    {
        public GameScene Scene { get; }
        public DXImageControl ClassIcon;
        public DXLabelControl NameLabel, LocationLabel;
        public DXButtonControl RemoveButton;

        public GroupMember Item { get => field; set => SetProperty(ref field, value); }
        public bool Selected { get => field; set => SetProperty(ref field, value); }

        public bool CanUpdateColour { get; set; }

        public GroupMemberListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 50F;

            ClassIcon = new DXImageControl(this)
            {
                X = 10,
                Width = 40,
                Height = 40,

                YPivot = 0.5F,
                YPercent = 0.5F,

                Index = 45,
            };

            // Sits 10 pixels right of the class icon and shares its top edge.
            NameLabel = new DXLabelControl(this)
            {
                X = ClassIcon.Area.Right + 10,
                Y = ClassIcon.Area.Top,

                IsInteractable = false,

                Text = "-",
                FontColour = Color.Yellow,

                Height = 25,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
            };

            // YPivot 1 anchors this label's bottom edge on the icon's bottom, so the name and
            // location stack beside the icon.
            LocationLabel = new DXLabelControl(this)
            {
                X = NameLabel.X,
                Y = ClassIcon.Area.Bottom,
                YPivot = 1F,

                Text = "-",
                FontColour = Color.White,

                TextYPivot = 0.5F,
                TextYPercent = 0.5F,

                IsInteractable = false,
            };

            // Pivots and percents of 1 pin the button to the row's bottom-right corner, inset by 5
            // pixels.
            RemoveButton = new DXButtonControl(this)
            {
                X = -5,
                Y = -5,

                XPivot = 1F,
                XPercent = 1F,
                YPivot = 1F,
                YPercent = 1F,

                Index = 193,
            };
            RemoveButton.MouseClick += (o, e) =>
            {
                if (Item == null)
                    return;

                // Only asks the server to remove the member by CharacterId; the row stays until
                // the list is replaced.
                Scene.Envir.Enqueue(new GroupRemove { Id = Item.CharacterId });
            };
        }

        public void UpdateDisplay()
        {
            if (Item == null)
                return;

            NameLabel.FontColour = Item.Id == 0 ? Color.White : Color.Green;
            // The icon index is offset from 44 by the class enum's numeric value, so a class value
            // of 2 gives index 46.
            ClassIcon.Index = 44 + (int)Item.Class;
            NameLabel.Text = Item.Name;
            LocationLabel.Text = Scene.Envir.Language.GetName(Item.MapInfo);

            // Visible only on rows for other players, and only while the local user counts as
            // leader. IsLeader also returns true for an empty list or when no member is flagged as
            // leader.
            RemoveButton.IsVisible = Item.Id != Scene.User.Id && Scene.GroupWindow.IsLeader;
            RemoveButton.TranslationKey = LanguageKey.RemoveMember;
        }

        /// <summary>
        /// Only an Item change re-renders the row; Selected changes are stored but not drawn.
        /// </summary>
        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Item):
                    UpdateDisplay();
                    break;
            }
        }

        public override void OnMouseClick(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (Item == null)
                return;

            switch (e.Button)
            {
                case System.Windows.Forms.MouseButtons.Right:
                    Scene.Envir.Enqueue(new Shared.Network.Game.InspectPlayer { Name = Item.Name });
                    break;
                case System.Windows.Forms.MouseButtons.Middle:
                    // Middle-click points both the user target and the explore target at the
                    // member's recorded location and map, then clears the auto-town return
                    // location.
                    Scene.AutoMove.UserTargetLocation = Item.Location;
                    Scene.AutoMove.UserTargetMapInfo = Item.MapInfo;
                    Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                    Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;
                    Scene.AutoTown.ClearReturnLocation();
                    break;
            }
        }
    }

    /// <summary>
    /// Party window whose AllowGroup value and Members list are filled in from outside.
    /// </summary>
    public class GroupWindow : DXWindowControl
    {
        public GameScene Scene { get; }
        public DXButtonControl SwitchButton { get; }
        public DXButtonControl InviteButton { get; }
        public DXButtonControl LeaveButton { get; }
        public DXListBoxControl<GroupMember> Members { get; }
        public DXComboBoxControl<AutoGainMode> AutoGainModeComboBox { get; }


        public bool AllowGroup { get; set; }
        /// <summary>
        /// While true, combo box selection changes are not sent to the server. Set it around code
        /// that writes SelectedItem from server data, or the change is echoed back as a
        /// GroupGainMode packet.
        /// </summary>
        public bool Updating { get; set; } = false;

        public GroupWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.GroupBox;

            Footer.IsVisible = false;
            IsVisible = false;

            // The initial label parameter (Allow) and index 191 match the AllowGroup == false
            // state that UpdateDisplay produces.
            SwitchButton = new DXButtonControl(ClientArea)
            {
                X = -10,
                XPercent = 1F,
                XPivot = 1F,
                Y = 10,

                Index = 191, 
                TranslationKey = LanguageKey.StopGroup, 
                TranslationParameters = [Scene.Envir.Language[LanguageKey.Allow]],
            };
            SwitchButton.MouseClick += (o, e) => 
            {
                // Requests the opposite of the current AllowGroup; the button only flips after
                // AllowGroup is updated and UpdateDisplay runs.
                Scene.Envir.Enqueue(new GroupSwitch { Allowed = !AllowGroup });
            };

            // The position is right-anchored to the left of the switch button. With X = -10 and a
            // switch width of w, it ends up at -10 - w - 5, leaving a 5-pixel gap.
            LeaveButton = new DXButtonControl(ClientArea)
            {
                X = SwitchButton.X - SwitchButton.Width - 5,
                Y = SwitchButton.Y,
                XPercent = 1,
                XPivot = 1,

                Index = 193,
                TranslationKey = LanguageKey.Leave,
            };
            LeaveButton.MouseClick += (o, e) => Scene.Envir.Enqueue(new GroupLeave());

            InviteButton = new DXButtonControl(ClientArea)
            {
                X = 10, 
                Y = SwitchButton.Y, 
                Width = 100,
                Height = 25,

                Index = 13, 
                Slice = new DXSlice(10), 
                LabelTranslationKey = LanguageKey.Invite, 
            };
            InviteButton.MouseClick += (o, e) => 
            {
                // Each click opens a new input box. Confirm sends the typed name as a GroupInvite
                // and disposes the box.
                DXTextInputWindow box = new DXTextInputWindow(Scene, LanguageKey.Name, LanguageKey.GroupInvite);
                box.ConfirmButton.MouseClick += (o, e) => 
                {
                    Scene.Envir.Enqueue(new GroupInvite { Name = box.InputBox.Text });
                    box.Dispose();
                };
            };

            AutoGainModeComboBox = new DXComboBoxControl<AutoGainMode>(ClientArea)
            {
                X = -10,
                XPercent = 1F,
                XPivot = 1F,

                Y = SwitchButton.Area.Bottom + 10,
                Width = 130,
                Height = 25,

                ExpandLineCount = 6,
            };
            // Fills the combo box with every AutoGainMode value, in enum declaration order.
            AutoGainModeComboBox.List.AddItems(Enum.GetValues<AutoGainMode>());
            AutoGainModeComboBox.PropertyChanged += (o, e) =>
            {
                // Reacts only to SelectedItem changes, and skips them while Updating is set.
                if (e.PropertyName != nameof(AutoGainModeComboBox.SelectedItem) || Updating)
                    return;

                Scene.Envir.Enqueue(new GroupGainMode { Mode = AutoGainModeComboBox.SelectedItem });
            };

            new DXLabelControl(ClientArea)
            {
                // An offset of -10 minus the combo width puts this label's right edge at the combo
                // box's left edge.
                X = -10 - AutoGainModeComboBox.Width,
                XPercent = 1F,
                XPivot = 1F,
                Height = 25,

                Y = AutoGainModeComboBox.Y,

                TranslationKey = LanguageKey.GainLayoutGroup,

                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
            };

            Members = new DXListBoxControl<GroupMember>(ClientArea, p => new GroupMemberListItem(p, Scene)) 
            { 
                X = 10,
                Y = AutoGainModeComboBox.Area.Bottom + 10,
                Width = 300,
                Height = 300,
                CanSelect = false,
                FullItemWidth = true,
            };

            new DXLabelControl(ClientArea)
            { 
                X = Members.Area.Left,
                Y = Members.Area.Bottom + 10,

                TranslationKey = LanguageKey.GroupTitle, 
                FontSize = 14,
                FontColour = Title.FontColour,
            };

            AutoSetClientWidth(10, 0);
            AutoSetClientHeight(10, 0);
        }

        public void UpdateDisplay()
        {
            // With AllowGroup true, the button shows the Stop text and index 190; otherwise it
            // shows Allow and index 191. The invite button hides once the member count reaches
            // GroupMemberLimit, so with a limit of 5 and 5 members it is hidden.
            SwitchButton.TranslationParameters = [AllowGroup ? Scene.Envir.Language[LanguageKey.Stop] : Scene.Envir.Language[LanguageKey.Allow]];
            SwitchButton.Index = AllowGroup ? 190 : 191;
            InviteButton.IsVisible = Members.Count < Scene.Envir.GroupMemberLimit;
            AutoGainModeComboBox.IsEnabled = IsLeader;
        }

        /// <summary>
        /// Returns true when there are no members, or when no member is flagged IsLeader. Otherwise
        /// it compares the flagged leader's CharacterId with the local user's. For example, with a
        /// flagged leader of CharacterId 7 and a user of CharacterId 9, it returns false.
        /// </summary>
        public bool IsLeader
        {
            get
            {
                if (Members.Count == 0)
                    return true;

                var leader = Members.Items.FirstOrDefault(m => m.IsLeader);
                if (leader == null)
                    return true;

                return leader.CharacterId == Scene.User.CharacterId;
            }
        }

        /// <summary>
        /// Prefers the member flagged as leader, falls back to the first member, and returns null
        /// for an empty list.
        /// </summary>
        public GroupMember? GetLeaderMember()
        {
            return Members.Items.FirstOrDefault(m => m.IsLeader) ?? Members.Items.FirstOrDefault();
        }

        public override void Show()
        {
            base.Show();
            // Notifies the scene of the opened window after the base Show has run.
            Scene.WindowOpened(WindowType.GroupBox);
        }
    }
}
