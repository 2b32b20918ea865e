using DXLibrary.Controls;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.ComponentModel;
using System.Drawing;

namespace Game.Scenes.Game
{
    /// <summary>
    /// The amount picker for buying: below the pad it shows what that many cost in the given
    /// currency (gold, game gold, fame or an item) beside what the user holds of it; the cost turns
    /// red when the user cannot pay. Callers read Amount in their Confirm handler.
    /// </summary>
    public class BuyItemAmountWindow : ItemAmountWindow
    {
        public ItemInfo Currency { get; }
        public long Price { get; }

        public DXLabelControl CostLabel;

        public BuyItemAmountWindow(GameScene scene, UserItem item, ItemInfo currency, long price, int min, int max) : base(scene, item, LanguageKey.Buy, min, max)
        {
            Currency = currency;
            Price = price;

            CostLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = ConfirmButton.Y,
                Height = 20,
            };
            ConfirmButton.Y = CostLabel.Y + CostLabel.Height + 10;
            ConfirmButton.LabelTranslationKey = LanguageKey.Buy;

            NumberPad.PropertyChanged += NumberPadOnPropertyChanged;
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

        private void NumberPadOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NumberPad.Value))
                UpdateCost();
        }
    }
}
