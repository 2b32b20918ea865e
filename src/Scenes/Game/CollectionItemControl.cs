/*
 * Displays one collection target as a 40 by 40 slot and lets the player act on it. Assigning
 * Target builds a one-item UserItem from the target's data. That item drives the icon, the hover
 * mouse item, the state-coloured border and badge, and both click actions. A left click opens an
 * amount window for handing the item in and sends a CollectionAdd request on confirm. A right
 * click loads the item into the market pre-order window. The slot stays hidden until its target
 * has an item.
 */
using System.Windows.Forms;
using DXLibrary.Controls;
using Game.Models;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class CollectionItemControl : DXControl
    {
        #region Properties
        public GameScene Scene { get; }

        #region Target

        private CollectionTargetInfo _Target;
        public CollectionTargetInfo Target
        {
            get { return _Target; }
            set { SetProperty(ref _Target, value, nameof(Target)); }
        }
        #endregion

        public DXImageControl Image;

        /// <summary>
        /// Display copy of the target's item, rebuilt whenever Target changes and null when the
        /// target has no item. Every action and the hover item check it first.
        /// </summary>
        private UserItem _userItem;

        public DXImageControl RarityBackground { get; set; }
        public DXImageControl NewLockedImage;
        #endregion
        public CollectionItemControl(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;
            Width = 40;
            Height = 40;
            BorderColour = System.Drawing.Color.Gray;

            RarityBackground = new DXImageControl(this)
            {
                Width = 40,
                Height = 40,
                Index = 220,
                IsInteractable = false,
                Opacity = 0.25F,
                IsVisible = false,
            };

            // Child of RarityBackground, so it is shown and hidden along with it.
            Image = new DXImageControl(RarityBackground)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                YPercent = 0.5F,
                YPivot = 0.5F,
                Library = Scene.Envir.GetLibrary(DXImageFile.Items),
                UseOffSet = false,
                IsInteractable = false
            };

            NewLockedImage = new DXImageControl(this)
            {
                X = 2,
                Y = 2,
                Index = 70,
                IsInteractable = false,
                IsVisible = false,
            };

            IsVisible = false;
        }

        public override void OnMouseEnter()
        {
            base.OnMouseEnter();

            // Only an enabled slot publishes its item as the scene's mouse item; OnMouseLeave
            // clears it in every case.
            if (FinalEnabled)
            {
                if (_userItem != null)
                    Scene.MouseItem = new ItemSelection { Item = _userItem, Grid = Scene.InventoryWindow.Grid, Slot = 0 };

                UpdateDisplay();
            }
        }

        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            Scene.MouseItem = null;
            UpdateDisplay();
        }

        public virtual void UpdateDisplay()
        {
            // Without a target item or a built UserItem, the slot falls back to a plain gray
            // border with no background or badge.
            if (Target?.Item == null || _userItem == null)
            {
                RarityBackground.IsVisible = false;
                BorderColour = System.Drawing.Color.Gray;
                NewLockedImage.IsVisible = false;
                return;
            }

            Image.Index = GetImage(Target.Item);
            NewLockedImage.IsVisible = true;
            RarityBackground.IsVisible = true;
            // Rarities missing from Globals.RarityColours are tinted yellow.
            RarityBackground.ForeColour = Globals.RarityColours.TryGetValue(Target.Item.Rarity, out var colour) ? colour : System.Drawing.Color.Yellow;

            // States are checked in order. A finished target or finished collection shows lime, a
            // target with HasItem set shows blue, and anything else also greys the icon.
            if (Target.Complete || Target.Collection.Complete)
            {
                BorderColour = System.Drawing.Color.Lime;
                Image.ForeColour = System.Drawing.Color.White;
                NewLockedImage.Index = 71;
            }
            else if (Target.HasItem)
            {
                BorderColour = System.Drawing.Color.DodgerBlue;
                Image.ForeColour = System.Drawing.Color.White;
                NewLockedImage.Index = 70;
            }
            else
            {
                BorderColour = System.Drawing.Color.Gray;
                Image.ForeColour = System.Drawing.Color.Gray;
                NewLockedImage.Index = 72;
            }
        }

        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            switch (e.Button)
            {
                case MouseButtons.Left:
                    {
                        // Hand-in is offered only for an incomplete target whose HasItem is set.
                        if (Target == null || _userItem == null || Target.Complete || !Target.HasItem)
                            return;

                        // Target is captured in a local, so the request sends the target that was
                        // clicked even if the slot receives a new Target before confirm is
                        // pressed.
                        CollectionTargetInfo target = Target;

                        var itemAmountWindow = new ItemAmountWindow(Scene, _userItem, LanguageKey.CompleteCollection)
                        {
                            NumberPad = { IsVisible = false }
                        };

                        // With the number pad hidden, the confirm button moves up into the pad's
                        // place and the window height is refit to the remaining content.
                        itemAmountWindow.ConfirmButton.Y = itemAmountWindow.NumberPad.Y;
                        itemAmountWindow.AutoSetClientHeight();

                        itemAmountWindow.ConfirmButton.MouseClick += (a, b) =>
                        {
                            // Each confirm click enqueues one CollectionAdd request carrying the
                            // captured target.
                            Scene.Envir.Enqueue(new Shared.Network.Game.CollectionAdd { Target = target });
                        };
                    }
                    break;
                case MouseButtons.Right:
                    {
                        if (_userItem == null)
                            return;

                        // The pre-order grid is cleared first so that it holds only this item
                        // before it is redrawn and shown.
                        Scene.MarketPreOrderWindow.SelectedItemGrid.Items.Clear();
                        Scene.MarketPreOrderWindow.SelectedItemGrid.Items.Add(_userItem);
                        Scene.MarketPreOrderWindow.SelectedItemGrid.UpdateDisplay();

                        Scene.MarketPreOrderWindow.Shrink();
                        Scene.MarketPreOrderWindow.Show();
                    }
                    break;
            }
        }

        public int GetImage(ItemInfo item)
        {
            if (item == null)
                return -1;

            // An AlternateImage of -1 means DefaultImage is used for every gender. Otherwise males
            // get DefaultImage and females get AlternateImage. Any other gender value gets -1, as
            // does a null item.
            if (item.AlternateImage == -1)
                return item.DefaultImage;

            return Scene.User.Gender switch
            {
                MirGender.Male => item.DefaultImage,
                MirGender.Female => item.AlternateImage,
                _ => -1,
            };
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Target):
                    // Stats are built from the target's own stats, and Amount is always 1. A
                    // Durability of 0 falls back to the item's default, so a target with
                    // Durability 0 on an item with Durability 5000 yields a UserItem at 5000.
                    _userItem = Target?.Item is null ? null : new UserItem(Target.Item) { Stats = new Shared.Models.Stats(Target.Stats), Durability = Target.Durability == 0 ? Target.Item.Durability : Target.Durability, Amount = 1 };
                    UpdateDisplay();
                    // Slots without a target item are hidden, which is how unused slots in a
                    // collection row disappear.
                    IsVisible = Target?.Item != null;

                    // When the pointer is already over this slot, leaving and re-entering swaps
                    // the scene's mouse item for the new target's item.
                    if (this == Manager.MouseControl)
                    {
                        OnMouseLeave();
                        OnMouseEnter();
                    }

                    break;
            }
        }
    }
}
