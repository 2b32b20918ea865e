/*
 * One row of the friends list. It shows a friend's class icon, name, current map and how long ago
 * they were online, and it turns right and middle clicks into an inspect request or an auto-move
 * target. Item and Selected are set through SetProperty, whose notification reaches
 * OnPropertyChanged: a new Item redraws text and background, and a selection change only
 * recolours. While the row is visible, Process also redraws it once per second of game time, so
 * the offline duration keeps counting.
 */
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;

namespace Game.Scenes.Game
{
    public class SocialListItem : DXControl, IDXListBoxItem<FriendInfo>
    {
        private FriendInfo _item;
        private bool _selected;

        public GameScene Scene { get; }
        public DXImageControl ClassIcon;
        public DXLabelControl NameLabel, LocationLabel, LastOnlineLabel;

        public FriendInfo Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
        /// <summary>
        /// Next game time at which Process redraws the row.
        /// </summary>
        public DateTime NextRefreshTime { get; set; }

        /// <summary>
        /// When false, UpdateColour always clears the background.
        /// </summary>
        public bool CanUpdateColour { get; set; } = true;

        public SocialListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 50;
            // Index 45 is only the starting icon; UpdateDisplay replaces it with one derived from
            // the friend's class.
            ClassIcon = new DXImageControl(this)
            {
                X = 10,
                Width = 40,
                Height = 40,
                YPivot = 0.5F,
                YPercent = 0.5F,
                Index = 45,
                IsInteractable = false,
            };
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
            LocationLabel = new DXLabelControl(this)
            {
                X = NameLabel.X,
                Y = ClassIcon.Area.Bottom,
                YPivot = 1,
                Text = "-",
                FontColour = Color.White,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                IsInteractable = false,
            };
            // Anchored to the row's right edge, 10 px in.
            LastOnlineLabel = new DXLabelControl(this)
            {
                X = -10,
                XPivot = 1,
                XPercent = 1,
                Y = ClassIcon.Area.Top,
                Text = "-",
                FontColour = Color.White,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                IsInteractable = false,
            };
        }

        public override void Process()
        {
            base.Process();

            if (!IsVisible)
                return;

            // Throttles redraws to one per second even though Process runs every frame.
            if (Manager.GameTime < NextRefreshTime)
                return;

            NextRefreshTime = Manager.GameTime.AddSeconds(1);
            UpdateDisplay();
        }
        /// <summary>
        /// Background priority: cleared when colouring is off or there is no item, then selected,
        /// then focused, then hovered, else cleared.
        /// </summary>
        private void UpdateColour()
        {
            if (!CanUpdateColour || Item == null)
            {
                BackColour = Color.Empty;
                return;
            }
            if (Selected)
            {
                BackColour = Color.FromArgb(128, 64, 64);
                return;
            }
            if (Manager.FocusControl == this)
                BackColour = Color.FromArgb(96, 48, 48);
            else if (Manager.MouseControl == this)
                BackColour = Color.FromArgb(64, 32, 32);
            else
                BackColour = Color.Empty;
        }
        public void UpdateDisplay()
        {
            // A null Item leaves the labels and icon as they were.
            if (Item != null)
            {
                // The icon index is 44 plus the class's numeric value, so a class value of 1 gives
                // index 45.
                ClassIcon.Index = 44 + (int)Item.Class;
                NameLabel.Text = Item.Name;
                LocationLabel.Text = Scene.Envir.Language.GetName(Item.MapInfo);

                // Online friends show the translated Now. Offline friends get literal red-tagged
                // elapsed time since LastOnline measured against server time, and their
                // TranslationKey is set back to None.
                if (Item.IsOnline)
                    LastOnlineLabel.TranslationKey = LanguageKey.Now;
                else
                {
                    LastOnlineLabel.Text = "<C=Red>" + Functions.GetString(Scene.Envir.ServerTime - Item.LastOnline);
                    LastOnlineLabel.TranslationKey = LanguageKey.None;
                }
            }
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                // An Item change needs both text and colour refreshed; a Selected change affects
                // colour only.
                case nameof(Item):
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case nameof(Selected):
                    UpdateColour();
                    break;
            }
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Empty rows ignore clicks.
            if (Item == null)
                return;

            switch (e.Button)
            {
                case MouseButtons.Right:
                    // Right click asks the server to inspect the friend by name.
                    Scene.Envir.Enqueue(new InspectPlayer { Name = Item.Name });
                    break;
                case MouseButtons.Middle:
                    // Middle click sets both the user target and the explore target to the
                    // friend's map and location, then clears the auto-town return location.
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
