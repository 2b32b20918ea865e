using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Picks how many of an item to buy, between min and max, and shows what that many cost in
    /// the given currency (gold, game gold, fame or an item) beside what the user holds of it;
    /// the cost turns red when the user cannot pay. Confirm and Close both close the window;
    /// callers read Amount in their Confirm handler.
    /// </summary>
    public class BuyItemAmountWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public UserItem Item { get; }
        public ItemInfo Currency { get; }
        public long Price { get; }

        public int Amount { get; private set; }

        public ItemGridControl ItemGrid;
        public DXNumberPadControl NumberPad;
        public DXLabelControl CostLabel;
        public DXButtonControl ConfirmButton;

        public BuyItemAmountWindow(GameScene scene, UserItem item, ItemInfo currency, long price, int min, int max) : base(scene)
        {
            Scene = scene;
            Item = new UserItem(item);
            Currency = currency;
            Price = price;

            Title.TranslationKey = LanguageKey.Buy;
            BackColour = Color.FromArgb(220, Color.Black);
            Footer.IsVisible = false;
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

            NumberPad = new DXNumberPadControl(ClientArea, min, max)
            {
                X = 15,
                Y = itemLabel.Y + itemLabel.Height + 10,
                BackColour = Color.Black
            };
            NumberPad.PropertyChanged += NumberPadOnPropertyChanged;

            CostLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = NumberPad.Y + NumberPad.Height + 10,
                Height = 20,
            };

            ConfirmButton = new DXButtonControl(ClientArea)
            {
                Y = CostLabel.Y + CostLabel.Height + 10,
                X = -15,
                XPivot = 1F,
                XPercent = 1F,
                Width = NumberPad.Width,
                Height = 25,
                LabelTranslationKey = LanguageKey.Buy
            };
            ConfirmButton.MouseClick += (a, b) => Dispose();

            CloseButton.MouseClick += (a, b) => Dispose();

            Amount = min;
            UpdateCost();

            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        private void UpdateCost()
        {
            long cost = Price * Amount;
            long held = Currency == null ? 0 : Scene.InventoryWindow.GetAmount(Currency);

            CostLabel.Text = $"{Scene.Envir.Language[LanguageKey.TotalCost]}: {cost:n0} {Scene.Envir.Language.GetName(Currency)} ({held:n0})";
            CostLabel.FontColour = cost > held ? Color.Red : Color.White;
        }

        public override void OnKeyPress(KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                ConfirmButton.InvokeMouseClick();
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }

        private void NumberPadOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(NumberPad.Value)) return;

            Amount = (int)NumberPad.Value;
            UpdateCost();
        }
    }
}
