/*
 * Shows one spell as a list row with its icon, its name, a level line and an Auto Use checkbox.
 * Assigning Item fires OnPropertyChanged, which runs UpdateDisplay. UpdateDisplay finds the user's
 * learned copy of the spell in Scene.Magics and shows either the required level (not learned) or
 * the current level and auto-use state (learned). While it runs, the Loading flag stops the
 * checkbox handler from treating these programmatic changes as user input. Clicking the row or its
 * icon hands a learned spell to MagicKeyWindow for key binding.
 */
using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network.Game;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class MagicInfoListItem : DXControl, IDXListBoxItem<MagicInfo>
    {
        public GameScene Scene { get; }

        public MagicInfo Item
        {
            get => _Item;
            set => SetProperty(ref _Item, value);
        }
        private MagicInfo _Item;

        public bool Selected
        {
            get => _Selected;
            set => SetProperty(ref _Selected, value);
        }
        private bool _Selected;

        public bool Loading { get; set; }

        public bool CanUpdateColour { get; set; } = true;

        public DXImageControl MagicIcon;
        public DXLabelControl NameLabel, LevelLabel;
        public DXCheckControl AutoUseCheckBox;

        public MagicInfoListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;
            Height = 60;

            MagicIcon = new DXImageControl(this)
            {
                X = 10,
                YPivot = 0.5f,
                YPercent = 0.5f,
                Width = 44,
                Height = 44,
                Library = scene.Envir.GetLibrary(DXImageFile.WHH_BagButtons),
            };
            MagicIcon.MouseEnter += (a, b) =>
            {
                // The tooltip shows the spell definition even when the user has not learned it.
                Scene.MouseMagic = Item;
            };
            MagicIcon.MouseLeave += (a, b) =>
            {
                Scene.MouseMagic = null;
            };

            MagicIcon.MouseClick += MagicIconOnMouseClick;
            // A click anywhere on the row does the same as a click on the icon.
            MouseClick += MagicIconOnMouseClick;

            NameLabel = new DXLabelControl(this)
            {
                X = MagicIcon.Area.Right + 10,
                Y = MagicIcon.Area.Top,
                IsInteractable = false,
                Text = "-",
                FontColour = Color.Yellow,
                Height = 25,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F
            };

            LevelLabel = new DXLabelControl(this)
            {
                X = NameLabel.X,
                Y = MagicIcon.Area.Bottom,
                YPivot = 1,
                IsInteractable = false,
                TranslationKey = LanguageKey.Level_Required,
                TranslationParameters = new object[] { "-" },
                FontColour = Color.Cornsilk,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F
            };

            AutoUseCheckBox = new DXCheckControl(this)
            {
                X = -10,
                Y = MagicIcon.Area.Bottom + 5,
                YPivot = 1,
                XPercent = 1,
                XPivot = 1,
                LabelTranslationKey = LanguageKey.Auto_Use,
            };
            // Ticking the box stores the new auto-use flag on the learned spell and sends a
            // MagicAutoToggle message with it.
            AutoUseCheckBox.PropertyChanged += (o, e) =>
            {
                // Ignores changes made by UpdateDisplay, so refreshing the row sends no message to
                // the server.
                if (Loading) return;
                if (e.PropertyName != nameof(DXCheckControl.Checked)) return;

                if (Item == null) return;

                // A learned spell matches the row if it has the same definition object, the same
                // Id or the same MagicType.
                var magic = Scene.Magics.FirstOrDefault(x => x.Info != null && Item != null && (x.Info == Item || x.Info.Id == Item.Id || x.Info.Type == Item.Type));
                if (magic != null)
                {
                    magic.AutoUse = AutoUseCheckBox.Checked;
                    Scene.Envir.Enqueue(new MagicAutoToggle() { MagicType = magic.Info.Type, AutoUse = magic.AutoUse });
                }
            };
        }

        private void MagicIconOnMouseClick(object sender, MouseEventArgs e)
        {
            if (Item == null) return;

            // These types never open the key-binding window.
            switch (Item.Type)
            {
                case MagicType.Invalid:
                case MagicType.SM_RESURRECTION:
                case MagicType.SM_MAGICRESIST:
                case MagicType.SM_RECALL:
                    return;
            }

            // Only a spell the user has learned can be bound; a click on an unlearned row does
            // nothing.
            var magic = Scene.Magics.FirstOrDefault(x => x.Info != null && (x.Info == Item || x.Info.Id == Item.Id || x.Info.Type == Item.Type));
            if (magic != null)
            {
                Scene.MagicKeyWindow.Magic = magic;
                Scene.MagicKeyWindow.Show();
            }
        }

        public void UpdateDisplay()
        {
            // Loading must be cleared on every exit below, or later checkbox ticks would never
            // reach the server.
            Loading = true;
            if (Item == null)
            {
                Loading = false;
                return;
            }

            MagicIcon.Index = (int)Item.Type;
            NameLabel.Text = Scene.Envir.Language.GetName(Item);
            // The checkbox is hidden for spells whose definition does not allow auto use.
            AutoUseCheckBox.IsVisible = Item.CanAutoUse;

            var magic = Scene.Magics.FirstOrDefault(x => x.Info != null && (x.Info == Item || x.Info.Id == Item.Id || x.Info.Type == Item.Type));
            if (magic == null)
            {
                // The required level turns red while the user is below it; for example, level 10
                // against a requirement of 12 shows red. The colour is passed as an ARGB integer
                // parameter to the translated text.
                var colour = Scene.User.Level < Item.RequiredLevel ? Color.Red : Color.White;
                LevelLabel.TranslationKey = LanguageKey.Level_Required_Coloured;
                LevelLabel.TranslationParameters = new object[] { colour.ToArgb(), Item.RequiredLevel };
                // Unchecking here happens while Loading is set, so no toggle message is sent.
                AutoUseCheckBox.Checked = false;
                AutoUseCheckBox.IsEnabled = false;

                Loading = false;
                return;
            }

            // Clearing the translation key lets the plain Text below be shown in place of the
            // translated template.
            LevelLabel.TranslationKey = LanguageKey.None;
            LevelLabel.Text = $"{Scene.Envir.Language[LanguageKey.Level]}: {magic.Level}";
                
            AutoUseCheckBox.Checked = magic.AutoUse;
            AutoUseCheckBox.IsEnabled = true;

            Loading = false;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(Item):
                    UpdateDisplay();
                    break;
            }
        }
    }
}
