/*
 * Draws one row of the ranking list: rank, class icon, name, and a value column whose meaning
 * follows the ranking type chosen in the ranking window. Setting Item raises a property change,
 * which OnPropertyChanged turns into UpdateDisplay, so the row redraws whenever the list gives it
 * a new entry. While Item is null, the row shows only a loading label and, if visible, flags the
 * ranking window to fetch data. Filled rows colour online players green and the local user gold.
 * Right-click requests an inspect; Alt with middle-click sends a chat goto for an online player.
 */
using DXLibrary;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public class RankingListItem : DXControl, IDXListBoxItem<ClientRanking>
    {
        #region Properties

        public GameScene Scene { get; }

        private ClientRanking _item;
        public ClientRanking Item
        {
            get => _item;
            // SetProperty raises the change that OnPropertyChanged uses to trigger UpdateDisplay.
            set => SetProperty(ref _item, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
        private bool _selected;

        public bool CanUpdateColour { get; set; }

        public DXLabelControl LoadingLabel;
        public DXImageControl ClassIcon;
        public DXLabelControl RankLabel;
        public DXLabelControl NameLabel;
        public DXLabelControl LevelLabel;

        #endregion

        public RankingListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 30;

            LoadingLabel = new DXLabelControl(this)
            {
                IsInteractable = false,
                TranslationKey = LanguageKey.Loading,
                FontColour = Color.Yellow,

                YPivot = 0.5F,
                YPercent = 0.5F,

                XPivot = 0.5f,
                XPercent = 0.5f,
            };

            RankLabel = new DXLabelControl(this)
            {
                X = 10,
                Width = 50,

                IsInteractable = false,
                FontColour = Color.White,

                YPivot = 0.5F,
                YPercent = 0.5F,
                IsVisible = false,

                TextXPivot = 0.5f,
                TextXPercent = 0.5f,
                ClipControls = true
            };

            // Placed 5 px past the rank label's right edge, which is 10 + 50 = 60, so the icon
            // starts at 65.
            ClassIcon = new DXImageControl(this)
            {
                X = RankLabel.Area.Right + 5,

                Width = 20,
                Height = 20,

                YPivot = 0.5F,
                YPercent = 0.5F,
                Index = 45,
                IsVisible = false
            };

            NameLabel = new DXLabelControl(this);
            // CopyFrom brings over RankLabel's X of 10 along with its other settings. Adding 50 +
            // 30 places the name at 90.
            NameLabel.CopyFrom(RankLabel);
            NameLabel.X += RankLabel.Width + 30;
            NameLabel.Width = 100;

            LevelLabel = new DXLabelControl(this);
            // Copies the name label's X of 90, then moves 100 further, so the level column starts
            // at 190.
            LevelLabel.CopyFrom(NameLabel);
            LevelLabel.X += NameLabel.Width;
            LevelLabel.Width = 100;

            // A new row is shown empty (loading) until its entry arrives; an empty entry raises no change.
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            if (Item == null)
            {
                // Only visible empty rows ask the ranking window to refresh, so scrolled-away rows
                // do not trigger requests.
                if (IsVisible)
                    Scene.RankingWindow.NeedUpdate = true;

                LoadingLabel.IsVisible = true;
                RankLabel.IsVisible = false;
                ClassIcon.IsVisible = false;
                NameLabel.IsVisible = false;
                LevelLabel.IsVisible = false;
                return;
            }

            LoadingLabel.IsVisible = false;
            RankLabel.IsVisible = true;
            ClassIcon.IsVisible = true;
            NameLabel.IsVisible = true;
            LevelLabel.IsVisible = true;

            Color color = Item.Online ? Color.Green : Color.White;

            // The local user's own row overrides the online green with gold.
            if (Item.Name == Scene.User.Name)
                color = Color.Gold;

            // Rank is zero-based, so 0 is shown as "1". The n0 format adds thousands separators.
            RankLabel.Text = $"{Item.Rank + 1:n0}";
            ClassIcon.Index = 44 + (int)Item.Class;
            ClassIcon.Hint = Scene.Envir.Language.GetEnumDescription(Item.Class);
            NameLabel.Text = Item.Name;
            RankLabel.FontColour = color;
            NameLabel.FontColour = color;
            LevelLabel.FontColour = color;
            // The value column depends on the selected ranking type: all level-style types show
            // Level, Collections is printed without separators, and any type not listed shows
            // "Unknown".
            LevelLabel.Text = Scene.RankingWindow.RankingTypeComboBox.SelectedItem switch
            {
                RankingType.Level or RankingType.HeroLevel or RankingType.HeroUnlocks or RankingType.Fishing or RankingType.Hybrid => $"{Item.Level:n0}",
                RankingType.Experience => $"{Item.ExperienceGained:n0}",
                RankingType.Achievements => $"{Item.Achievements:n0}",
                RankingType.Collections => $"{Item.Collections}",
                RankingType.Bestiary => $"{Item.HuntingLog:n0}",
                RankingType.AccountLevel => $"{Item.AccountLevel:n0}",
                _ => "Unknown",
            };
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Base click handling still runs for empty rows, but they send nothing.
            if (Item == null) return;

            switch (e.Button)
            {
                case MouseButtons.Right:
                    Scene.Envir.Enqueue(new InspectPlayer() { Name = Item.Name });
                    break;
                case MouseButtons.Middle:
                    // The goto command is sent only while Alt is held and the ranked player is
                    // online.
                    if (Manager.Alt && Item.Online)
                        Scene.Envir.Enqueue(new Chat { Message = $"@GoTo {Item.Name}" });
                    break;
                default:
                    break;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // This is the link that redraws the row whenever a new entry is assigned.
            if (propertyName == nameof(Item))
                UpdateDisplay();
        }
    }
}
