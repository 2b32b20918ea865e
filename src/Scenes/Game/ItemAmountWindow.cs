/*
 * Shows a modal prompt with one read-only item cell, the item's name and a number pad for choosing
 * a quantity between min and max. Amount starts at min and follows every change of the pad's
 * Value. Confirm, Enter and the close button all dispose the window, and Amount holds the last
 * chosen value.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.DbModels;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class ItemAmountWindow : DXWindowControl
    {
        #region Properties

        public GameScene Scene { get; }

        public UserItem Item { get; }

        public int Amount { get; set; }

        #endregion

        #region Controls

        public ItemGridControl ItemGrid;

        public DXNumberPadControl NumberPad;

        public DXNumberBox<long> AmountTextBox => NumberPad.NumberBox;

        public DXButtonControl ConfirmButton;

        public ItemAmountWindow(GameScene scene, UserItem item, LanguageKey key, int min = 1, int max = 1) : base(scene)
        {
            Scene = scene;
            // The grid displays a new UserItem built from the given item, not the caller's
            // instance.
            Item = new UserItem(item);

            Title.TranslationKey = key;

            BackColour = Color.FromArgb(220, Color.Black);

            Footer.IsVisible = false;

            // Modal keeps input on this prompt until it is disposed.
            Modal = true;

            ItemGrid = new ItemGridControl(ClientArea, scene)
            {
                Y = 15,
                XPercent = 0.5F,
                XPivot = 0.5F,
                GridType = GridType.Inspect,
                GridWidth = 1,
                GridHeight = 1,
                GridLength = 1,
                ReadOnly = true,
            };

            ItemGrid.ScrollBar.IsVisible = false;

            // The item is added to the one-cell grid before UpdateDisplay so the cell shows it.
            ItemGrid.Items.Add(Item);

            ItemGrid.UpdateDisplay();

            DXLabelControl itemLabel = new DXLabelControl(ClientArea)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = ItemGrid.Area.Bottom + 10,
                Height = 25,
                TextYPivot = 0.5F,
                TextYPercent = 0.5F,
                Text = Scene.Envir.Language.GetName(item.Info)
            };


            // The pad enforces the min and max passed in; with the defaults both are 1.
            NumberPad = new DXNumberPadControl(ClientArea, min, max)
            {
                X = 15,
                Y = itemLabel.Y + itemLabel.Height + 10,
                BackColour = Color.Black
            };
            NumberPad.PropertyChanged += NumberPadOnPropertyChanged;

            ConfirmButton = new DXButtonControl(ClientArea)
            {
                Y = NumberPad.Y + NumberPad.Height + 10,
                X = -15,
                XPivot = 1F,
                XPercent = 1F,
                Width = NumberPad.Width,
                Height = 25,
                LabelTranslationKey = LanguageKey.Confirm
            };
            // Confirm only closes the window; the chosen quantity stays in Amount for whoever
            // created the prompt.
            ConfirmButton.MouseClick += (a, b) => Dispose();

            CloseButton.MouseClick += (a, b) => Dispose();

            AutoSetClientWidth();
            AutoSetClientHeight();

            // Set last, after the pad exists, so Amount holds min until the pad's value first
            // changes.
            Amount = min;
        }

        public override void OnKeyPress(KeyPressEventArgs e)
        {
            // Enter acts as a click on Confirm and is marked handled before the base class runs.
            if (e.KeyChar == '\r')
            {
                ConfirmButton.InvokeMouseClick();
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }

        private void NumberPadOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NumberPad.Value))
            {
                // The pad value is a long and is cast to int for Amount.
                Amount = (int) NumberPad.Value;
            }
        }
        
        #endregion
    }
}
