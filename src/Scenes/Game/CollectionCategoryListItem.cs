/*
 * Draws one item-category row in the collection category list and works out whether that category
 * has any collection entries and whether anything in it can be handed in. UpdateDisplay scans
 * every CollectionInfo in the local database, sets IsEnabled and the alert icon from the result,
 * and then restyles the row. UpdateColour derives text and background colours from the enabled,
 * selected, focus and hover states. Setting Item reruns the scan, while selection, mouse and focus
 * changes only restyle the row.
 */
using DXLibrary.Controls;
using Shared.Enums;
using System.Drawing;

namespace Game.Scenes.Game
{
    public class CollectionCategoryListItem : DXControl, IDXListBoxItem<ItemType>
    {
        #region Properties
        public GameScene Scene { get; }

        #region Item

        private ItemType _Item;
        public ItemType Item
        {
            get { return _Item; }
            set { SetProperty(ref _Item, value, nameof(Item)); }
        }
        #endregion

        #region Selected

        private bool _Selected;
        public bool Selected
        {
            get => _Selected;
            set { SetProperty(ref _Selected, value, nameof(Selected)); }
        }
        #endregion

        public bool CanUpdateColour { get; set; } = true;

        public DXLabelControl NameLabel;
        public DXImageControl AlertIcon;

        #endregion

        #region Constructor
        public CollectionCategoryListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 35;

            NameLabel = new DXLabelControl(this)
            {
                X = 10,
                YPercent = 0.5F,
                YPivot = 0.5F,
                FontColour = Color.Yellow,
                IsInteractable = false
            };

            AlertIcon = new DXImageControl(this)
            {
                X = 5,
                YPercent = 0.5F,
                YPivot = 0.5F,
                Index = 73,
                IsVisible = false,
                IsInteractable = false,
            };

            // When the alert icon appears, the name moves to 5 pixels past the icon's right edge;
            // when it hides, the name returns to X 10.
            AlertIcon.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IsVisible))
                {
                    NameLabel.X = AlertIcon.IsVisible ? AlertIcon.Area.Right + 5 : 10;
                }
            };
        }
        #endregion

        #region Methods
        public void UpdateDisplay()
        {
            NameLabel.Text = Scene.Envir.Language.GetEnumDescription(Item);

            bool hasItems = false;
            bool canHandIn = false;

            // The loop stops early only once both flags are true; otherwise it visits every
            // collection.
            foreach (var collectionInfo in Scene.Envir.Context.GetItems<Shared.DbModels.CollectionInfo>())
            {
                bool hasItem = false;

                foreach (var target in collectionInfo.Targets)
                {
                    if (target.Item == null) continue;

                    // ItemType.Nothing acts as an all-categories row, so any target with an item
                    // counts as a match.
                    if (Item == ItemType.Nothing || target.Item.Type == Item)
                    {
                        hasItems = true;
                        hasItem = true;
                        break;
                    }
                }

                if (!hasItem) continue;

                // Hand-in is checked over all targets of a matching collection, not only those of
                // this category. A target qualifies when neither it nor its collection is complete
                // and its HasItem is set.
                foreach (var target in collectionInfo.Targets)
                {
                    if (target.Item == null) continue;
                    if (collectionInfo.Complete || target.Complete || !target.HasItem) continue;

                    canHandIn = true;
                    break;
                }

                if (hasItems && canHandIn)
                    break;
            }

            // A category with no matching collections is disabled, and UpdateColour then draws it
            // gray with no background.
            IsEnabled = hasItems;
            AlertIcon.IsVisible = canHandIn;

            UpdateColour();
        }
        private void UpdateColour()
        {
            // Disabled rows, and rows with colour updates turned off, ignore selection, focus and
            // hover.
            if (!CanUpdateColour || !IsEnabled)
            {
                NameLabel.FontColour = Color.Gray;
                NameLabel.FontStyle = FontStyle.Regular;
                BackColour = Color.Empty;
                return;
            }

            NameLabel.FontColour = Color.White;

            // A selected row gets bold text and a fixed background whatever its focus or hover
            // state.
            if (Selected)
            {
                NameLabel.FontColour = Color.White;
                NameLabel.FontStyle = FontStyle.Bold;
                BackColour = Color.FromArgb(128, 64, 64);
            }
            else
            {
                NameLabel.FontColour = Color.Cornsilk;
                NameLabel.FontStyle = FontStyle.Regular;

                // Focus outranks hover and gets its own shade; a row with neither has no
                // background.
                if (Manager.FocusControl == this)
                    BackColour = Color.FromArgb(96, 48, 48);
                else if (Manager.MouseControl == this)
                    BackColour = Color.FromArgb(64, 32, 32);
                else
                    BackColour = Color.Empty;
            }
        }

        /// <summary>
        /// Hover and focus changes only restyle the row; they never rescan collections.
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

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Changing Item rescans collections, while changing Selected only restyles. IsEnabled
            // and the alert icon therefore keep their last computed values until the next scan.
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
        #endregion
    }
}
