/*
 * A row control for a quest category list. It shows the category's enum description, shows an
 * alert icon when any quest in that category passes the scene's ShowQuestAlert check, and sets
 * font and background from selection, focus and hover. When Item changes, the OnPropertyChanged
 * override rebuilds the text, the alert and the colours. When Selected changes, it only recolours.
 * The mouse and focus overrides recolour after their base calls, because UpdateColour reads the
 * manager's current mouse and focus controls.
 */
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FontStyle = System.Drawing.FontStyle;
using FormsKeys = System.Windows.Forms.Keys;
using Font = System.Drawing.Font;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace Game.Scenes.Game
{
    public class QuestCategoryListItem : DXControl, IDXListBoxItem<QuestCategory>
    {
        public GameScene Scene { get; }

        public DXLabelControl NameLabel;
        public DXImageControl AlertIcon;

        public QuestCategory Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }
        private QuestCategory _item;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
        private bool _selected;

        public bool CanUpdateColour { get; set; } = true;

        public QuestCategoryListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 40;

            NameLabel = new(this)
            {
                X = 10,
                YPercent = 0.5F,
                YPivot = 0.5F,

                FontColour = Color.Yellow,
                IsInteractable = false,
            };

            AlertIcon = new(this)
            {
                X = 5,
                YPercent = 0.5F,
                YPivot = 0.5F,

                Index = 73,
                IsVisible = false,
                IsInteractable = false,
            };

            // Moves the label to 5 pixels right of the icon while the icon is visible and back to
            // X 10 when it is hidden, so the text never overlaps the icon. Other property changes
            // are ignored.
            AlertIcon.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(IsVisible)) return;

                NameLabel.X = AlertIcon.IsVisible ? AlertIcon.Area.Right + 5 : 10;
            };
        }

        public void UpdateDisplay() //Sets the Display based on the Item
        {
            NameLabel.Text = Functions.GetEnumDescription(Item);

            bool alert = false;

            // Scans every QuestInfo in the context and stops at the first quest of this category
            // that the scene reports as alert-worthy. If no quest qualifies, alert stays false and
            // the icon is hidden.
            foreach (QuestInfo quest in Scene.Envir.Context.GetItems<QuestInfo>())
            {
                if (quest.Category != Item) continue;

                if (!Scene.ShowQuestAlert(quest))
                    continue;

                alert = true;
                break;
            }

            AlertIcon.IsVisible = alert;

            UpdateColour();
        }

        private void UpdateColour()
        {
            // A row that is disabled, or has colour updates switched off, is gray with regular
            // font and no background, whatever its selection, focus or hover state.
            if (!CanUpdateColour || !IsEnabled)
            {
                NameLabel.FontColour = Color.Gray;
                NameLabel.FontStyle = FontStyle.Regular;
                BackColour = Color.Empty;
                return;
            }

            NameLabel.FontColour = Color.White;

            // Each branch below returns, so only one state applies, in the order selected,
            // focused, hovered, then none. A selected row under the mouse keeps 128,64,64.
            if (Selected)
            {
                NameLabel.FontStyle = FontStyle.Bold;
                NameLabel.FontColour = Color.White;
                NameLabel.UpdateLabel();
                BackColour = Color.FromArgb(128, 64, 64);
                return;
            }

            NameLabel.FontColour = Color.Cornsilk;
            NameLabel.FontStyle = FontStyle.Regular;
            if (Manager.FocusControl == this)
            {
                BackColour = Color.FromArgb(96, 48, 48);
                return;
            }

            if (Manager.MouseControl == this)
            {
                BackColour = Color.FromArgb(64, 32, 32);
                return;
            }

            BackColour = Color.Empty;
        }

        /// <summary>
        /// These four overrides recolour because the background depends on whether this row is the
        /// manager's mouse or focus control.
        /// </summary>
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

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                // A new category changes the label text and the alert, while a selection change
                // affects only colours.
                case nameof(Item):
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case nameof(Selected):
                    UpdateColour();
                    break;
            }
        }
    }
}
