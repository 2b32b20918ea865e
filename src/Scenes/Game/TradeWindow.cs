using DXLibrary.Controls;
using Shared.Enums;
using Shared.Network.Game;
using System.Drawing;

namespace Game.Scenes.Game
{
    /// <summary>
    /// An open trade: the partner's offered items and gold on the left, the user's on the right.
    /// Items reach the user's side by being moved onto its grid (GridType.TradeYour); gold is
    /// offered by clicking the user's gold; Confirm accepts, and closing the window ends the trade.
    /// </summary>
    public class TradeWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        /// <summary>
        /// True while the server holds a trade open; a window closed while trading tells it so.
        /// </summary>
        public bool Trading { get; set; }

        public DXLabelControl PartnerNameLabel { get; }
        public ItemGridControl PartnerItemGrid { get; }
        public DXLabelControl PartnerGoldLabel { get; }

        public ItemGridControl UserItemGrid { get; }
        public DXLabelControl UserGoldLabel { get; }

        public DXButtonControl ConfirmButton { get; }

        public TradeWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            Title.TranslationKey = LanguageKey.Trade;
            Footer.IsVisible = false;
            IsVisible = false;

            PartnerNameLabel = new DXLabelControl(ClientArea)
            {
                X = 15,
                Y = 15,
                FontColour = Color.Gold,
            };

            PartnerItemGrid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.None,
                X = 15,
                Y = 40,
                GridWidth = 5,
                GridHeight = 4,
                GridLength = 20,
                ReadOnly = true,
                ListMode = true,
            };

            PartnerGoldLabel = CreateGoldLabel(PartnerItemGrid);

            DXLabelControl userLabel = new DXLabelControl(ClientArea)
            {
                X = PartnerItemGrid.Area.Right + 30,
                Y = 15,
                Text = Scene.User?.Name,
                FontColour = Color.Gold,
            };

            UserItemGrid = new ItemGridControl(ClientArea, Scene)
            {
                GridType = GridType.TradeYour,
                X = userLabel.X,
                Y = 40,
                GridWidth = 5,
                GridHeight = 4,
                GridLength = 20,
                ReadOnly = true,
            };

            UserGoldLabel = CreateGoldLabel(UserItemGrid);
            UserGoldLabel.IsInteractable = true;
            UserGoldLabel.MouseClick += (o, e) => OfferGold();

            ConfirmButton = new DXButtonControl(ClientArea)
            {
                X = UserItemGrid.Area.Right - 100,
                Y = UserGoldLabel.Area.Bottom + 10,
                Width = 100,
                Height = 25,
                LabelTranslationKey = LanguageKey.Confirm,
            };
            ConfirmButton.MouseClick += (o, e) => Scene.Envir.Enqueue(new TradeConfirm());

            AutoSetClientWidth();
            AutoSetClientHeight();
        }

        private DXLabelControl CreateGoldLabel(ItemGridControl grid)
        {
            return new DXLabelControl(ClientArea)
            {
                X = grid.X,
                Y = grid.Area.Bottom + 10,
                Width = grid.Width,
                Height = 20,
                BorderColour = Color.FromArgb(99, 99, 99),
                Text = "0",
                IsInteractable = false,
            };
        }

        /// <summary>
        /// Asks for an amount of gold and offers it; text that is not a whole number up to the
        /// user's gold sends nothing.
        /// </summary>
        private void OfferGold()
        {
            DXTextInputWindow box = new DXTextInputWindow(Scene, LanguageKey.Trade, LanguageKey.Gold);

            box.ConfirmButton.MouseClick += (o, e) =>
            {
                if (!long.TryParse(box.InputTextBox.Text.Replace(",", string.Empty), out long amount) || amount < 0 || amount > Scene.Gold) return;

                Scene.Envir.Enqueue(new TradeGold { Amount = amount });
            };
        }

        public override void Hide()
        {
            base.Hide();

            // Closing an open trade cancels it; the server answers with TradeClose, which clears
            // Trading before hiding again.
            if (Trading)
            {
                Trading = false;
                Scene.Envir.Enqueue(new TradeClose());
            }

            PartnerItemGrid.Items.Clear();
            PartnerItemGrid.UpdateDisplay();
            UserItemGrid.Items.Clear();
            UserItemGrid.UpdateDisplay();
            PartnerGoldLabel.Text = "0";
            UserGoldLabel.Text = "0";
        }
    }
}
