/*
 * Draws one row of the guild member list, showing class icon, name, rank, location, last-online
 * time and an edit button. Each row re-renders itself once per second while visible, so the
 * elapsed last-online time keeps counting without new data. Background highlighting follows the
 * mouse: enter, leave and focus events all recompute it through UpdateColour. Clicking Edit hands
 * the row's member to Scene.GuildMemberWindow and shows it. Right- and middle-clicks inspect the
 * player or set the scene's auto-move targets.
 */
using Game.Envir;
using System;
using System.Drawing;
using System.Windows.Forms;
using Shared.Models;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared.Enums;
using Shared.Network.Game;
using Shared;

namespace Game.Scenes.Game
{
    public class GuildMemberListItem : DXControl, IDXListBoxItem<UserGuildMember>
    {
        public GameScene Scene { get; }

        public DXImageControl ClassIcon, InfoIcon;
        public DXLabelControl NameLabel, GuildRankLabel, LocationLabel, LastOnlineLabel;
        public DXButtonControl EditButton;
        public UserGuildMember Item { get => field; set => SetProperty(ref field, value); }
        public bool Selected { get => field; set => SetProperty(ref field, value); }
        public DateTime NextRefreshTime { get; set; }

        public bool CanUpdateColour { get; set; } = true;

        public GuildMemberListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 40F;

            ClassIcon = new DXImageControl(this)
            {
                X = 10,
                Width = 25,
                Height = 25,

                YPivot = 0.5F,
                YPercent = 0.5F,

                Index = 45,
                IsInteractable = false,
            };

            InfoIcon = new DXImageControl(this)
            {
                X = ClassIcon.Area.Right + 10,

                Width = 15,
                Height = 15,

                YPivot = 0.5F,
                YPercent = 0.5F,

                Index = 17,
            };

            NameLabel = new DXLabelControl(this)
            {
                X = ClassIcon.Area.Right + 10,

                YPercent = 0.5F,
                YPivot = 0.5F,
                Width = 120,

                IsInteractable = false,

                TextXPercent = 0.5F,
                TextXPivot = 0.5F,
            };

            // Each following label copies NameLabel's layout and shifts right by the previous
            // label's width. For example, if the name starts at X 45, the rank starts at 165 (45 +
            // 120), the location at 285 (165 + 120) and the last-online label at 455 (285 + 170).
            GuildRankLabel = new DXLabelControl(this);
            GuildRankLabel.CopyFrom(NameLabel);
            GuildRankLabel.X += NameLabel.Width;

            LocationLabel = new DXLabelControl(this);
            LocationLabel.CopyFrom(GuildRankLabel);
            LocationLabel.Width = 170;
            LocationLabel.X += GuildRankLabel.Width;

            LastOnlineLabel = new DXLabelControl(this);
            LastOnlineLabel.CopyFrom(LocationLabel);
            LastOnlineLabel.Width = 100;
            LastOnlineLabel.X += LocationLabel.Width;
            
            EditButton = new DXButtonControl(this)
            {
                X = LastOnlineLabel.Area.Right + 10,
                Width = 60,
                Height = 24,
                
                LabelTranslationKey = LanguageKey.Edit,

                YPercent = 0.5F,
                YPivot = 0.5F,

                Index = 13,
                Slice = new DXSlice(10),
            };
            EditButton.MouseClick += (o, e) =>
            {
                if (Item == null)
                    return;

                Scene.GuildMemberWindow.Member = Item;
                Scene.GuildMemberWindow.Show();
            };
        }

        /// <summary>
        /// Throttles UpdateDisplay to at most once per second of game time, and only while the row
        /// is visible.
        /// </summary>
        public override void Process()
        {
            base.Process();

            if (!IsVisible || Manager.GameTime < NextRefreshTime)
                return;

            // The next refresh is scheduled from the current game time rather than the previous
            // deadline.
            NextRefreshTime = Manager.GameTime.AddSeconds(1);

            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            if (Item == null)
                return;

            // Uses the same 44-based offset scheme for the class icon as the group list.
            ClassIcon.Index = 44 + (int)Item.Class;
            NameLabel.Text = Item.Name;
            GuildRankLabel.Text = Scene.Envir.Language.GetEnumDescription(Item.Rank);
            LocationLabel.Text = Item.MapInfo == null ? Scene.Envir.Language[LanguageKey.UnknownLocation] : Scene.Envir.Language.GetName(Item.MapInfo);
            // The edit button is enabled only when the local user's guild rank, read from
            // GuildWindow, is RankLeader or RankViceLeader.
            EditButton.IsEnabled = Scene.GuildWindow.Rank == GuildRank.RankLeader || Scene.GuildWindow.Rank == GuildRank.RankViceLeader;

            // Online members show the translated Online text. Offline members show red elapsed
            // time since LastOnline. TranslationKey is then set to None so the raw text is not
            // replaced by a translation.
            if (Item.IsOnline)
                LastOnlineLabel.TranslationKey = LanguageKey.Online;
            else
            {
                LastOnlineLabel.Text = "<C=Red>" + Functions.GetString(Scene.Envir.ServerTime - Item.LastOnline);
                LastOnlineLabel.TranslationKey = LanguageKey.None;
            }

            InfoIcon.Hint = $"{Item.Name}\nLevel: {Item.Level}\nGold Contribution: {Item.GuildGoldGained:n0}\nExp. Contribution: {Item.GuildExperienceGained:n0}";

            // The colour is recomputed here because this runs every second, not only on mouse
            // events.
            UpdateColour();
        }

        /// <summary>
        /// Highlights the row only while the mouse is over it and the row is enabled, has an Item
        /// and allows colouring; in every other case the background is cleared.
        /// </summary>
        private void UpdateColour()
        {
            if (Item == null || !CanUpdateColour || !IsEnabled)
            {
                BackColour = Color.Empty;
                return;
            }

            if (Manager.MouseControl == this)
                BackColour = Color.FromArgb(64, 32, 32);
            else
                BackColour = Color.Empty;
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();

            UpdateColour();
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();

            UpdateColour();
        }

        public override void OnFocus()
        {
            base.OnFocus();

            UpdateColour();
        }

        public override void OnLostFocus()
        {
            base.OnLostFocus();

            UpdateColour();
        }

        /// <summary>
        /// Item changes redraw the row and its colour, while Selected changes only recompute the
        /// colour.
        /// </summary>
        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Item):
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case nameof(Selected):
                    UpdateColour();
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
                    Scene.Envir.Enqueue(new InspectPlayer { Name = Item.Name });
                    break;
                // Sets the user target to the member's location and map, copies them into the
                // explore target and clears the auto-town return location, the same as the group
                // row.
                case System.Windows.Forms.MouseButtons.Middle:
                    Scene.AutoMove.UserTargetLocation = Item.Location;
                    Scene.AutoMove.UserTargetMapInfo = Item.MapInfo;
                    Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                    Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;
                    Scene.AutoTown.ClearReturnLocation();
                    break;
            }
        }
    }
}
