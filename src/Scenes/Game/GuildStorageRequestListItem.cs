/*
 * Shows one pending guild storage request as a list row: a one-cell grid with the requested item,
 * the item's name, the requesting character's name, and Accept and Deny/Cancel buttons. Setting
 * Item triggers UpdateDisplay. It rebuilds the grid from a new UserItem made from the request's
 * item. It then sets button labels and visibility from whether the request is the user's own and
 * from the user's guild rank. Clicks queue GuildStorageAccept or GuildStorageCancel packets keyed
 * by item Id and character Id. The background reflects selection, then focus, then hover.
 */
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Shared;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public class GuildStorageRequestListItem : DXControl, IDXListBoxItem<UserStorageRequest>
    {
        public GameScene Scene { get; }

        public UserStorageRequest Item
        {
            get => _Item;
            set => SetProperty(ref _Item, value);
        }
        private UserStorageRequest _Item;

        public bool Selected
        {
            get => _Selected;
            set => SetProperty(ref _Selected, value);
        }
        private bool _Selected;

        public bool CanUpdateColour { get; set; } = true;

        public ItemGridControl ItemGrid;
        public DXLabelControl NameLabel;
        public DXLabelControl CharacterNameLabel;
        public DXButtonControl AcceptButton;
        public DXButtonControl DenyButton;

        public GuildStorageRequestListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 80;

            // One read-only cell, with its scrollbar hidden below, so the grid only displays the
            // request's item.
            ItemGrid = new ItemGridControl(this, scene)
            {
                X = 5,
                Y = 5,
                GridType = GridType.None,
                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1,
                ReadOnly = true
            };

            ItemGrid.ScrollBar.IsVisible = false;

            // A click on the item cell is passed on as a click on the row itself.
            ItemGrid.Cells[0].MouseClick += (_, _) => { InvokeMouseClick(); };

            NameLabel = new DXLabelControl(this)
            {
                X = ItemGrid.Area.Right + 10,
                Y = ItemGrid.Area.Top,
                IsInteractable = false,
                Text = "-",
                FontColour = Color.Yellow,
                Height = 25,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F
            };

            // YPivot 1 anchors this label's bottom at the grid's bottom edge, under NameLabel,
            // which sits at the grid's top.
            CharacterNameLabel = new DXLabelControl(this)
            {
                X = ItemGrid.Area.Right + 10,
                Y = ItemGrid.Area.Bottom,
                YPivot = 1,
                Text = "-",
                FontColour = Color.White,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                PassThrough = true
            };

            // Y of -5 with YPercent and YPivot of 1 places the button's bottom 5 above the row's
            // bottom edge.
            AcceptButton = new DXButtonControl(this)
            {
                X = NameLabel.Area.Left,
                Y = -5,
                YPercent = 1,
                YPivot = 1,
                Width = 80,
                Height = 25,
                LabelTranslationKey = LanguageKey.Accept,
                Index = 13,
                Slice = new DXSlice(10),
            };

            // Sends Accept = true; the Deny path below sends the same packet type without setting
            // Accept.
            AcceptButton.MouseClick += (_, _) =>
            {
                Scene.Envir.Enqueue(new GuildStorageAccept
                {
                    ItemId = Item.Item.Id,
                    CharacterId = Item.CharacterId,
                    Accept = true
                });
            };

            DenyButton = new DXButtonControl(this);
            // Takes AcceptButton's size and placement, then moves it 10 to the right of Accept
            // with its own label.
            DenyButton.CopyFrom(AcceptButton);
            DenyButton.X = AcceptButton.Area.Right + 10;
            DenyButton.LabelTranslationKey = LanguageKey.Deny;

            // The user's own request is withdrawn with GuildStorageCancel by item Id alone. Anyone
            // else's request gets a GuildStorageAccept that leaves Accept unset.
            DenyButton.MouseClick += (_, _) =>
            {
                if (Item.CharacterId == Scene.User.CharacterId)
                {
                    Scene.Envir.Enqueue(new GuildStorageCancel
                    {
                        ItemId = Item.Item.Id
                    });
                }
                else
                {
                    Scene.Envir.Enqueue(new GuildStorageAccept
                    {
                        ItemId = Item.Item.Id,
                        CharacterId = Item.CharacterId,
                    });
                }
            };
        }

        public void UpdateDisplay()
        {
            if (Item != null)
            {
                // Clears and re-adds so the grid holds exactly the current request's item, wrapped
                // in a fresh UserItem each refresh.
                ItemGrid.Items.Clear();
                ItemGrid.Items.Add(new UserItem(Item.Item));
                ItemGrid.UpdateDisplay();

                NameLabel.Text = Scene.Envir.Language.GetName(Item.Item.Info);

                CharacterNameLabel.Text = Item.CharacterName;

                // Own requests are recognised here by character name. They show in lime, and the
                // second button becomes Cancel, visible at any rank.
                if (CharacterNameLabel.Text == Scene.User.Name)
                {
                    CharacterNameLabel.FontColour = Color.Lime;
                    DenyButton.LabelTranslationKey = LanguageKey.Cancel;
                    DenyButton.IsVisible = true;
                }
                else
                {
                    CharacterNameLabel.FontColour = Color.White;
                    DenyButton.LabelTranslationKey = LanguageKey.Deny;
                    DenyButton.IsVisible = (Scene.GuildWindow.Rank is MemberRank.Deputy or MemberRank.Leader);
                }

                // Only a Deputy or Leader sees Accept. An ordinary member sees just Cancel on
                // their own requests and no buttons on other members' requests.
                AcceptButton.IsVisible = (Scene.GuildWindow.Rank is MemberRank.Deputy or MemberRank.Leader);
            }
        }

        private void UpdateColour()
        {
            if (Item == null || !CanUpdateColour)
            {
                BackColour = Color.Empty;
                return;
            }

            // Priority runs selected, then focused, then hovered, each a darker shade of the same
            // tint. For example, a selected row that is also hovered stays at 128,64,64.
            if (Selected)
            {
                BackColour = Color.FromArgb(128, 64, 64);
                return;
            }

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

            switch (propertyName)
            {
                case "Item":
                    UpdateDisplay();
                    UpdateColour();
                    break;
                case "Selected":
                    UpdateColour();
                    break;
            }
        }
    }
}
