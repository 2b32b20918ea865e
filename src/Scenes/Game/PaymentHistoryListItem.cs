/*
 * Shows one row of payment history: the date, amount and method, each as a caption followed by a
 * bordered value box. Setting Item refreshes the value texts through OnPropertyChanged. Mouse and
 * focus events recolour the row, so it is highlighted while the pointer is over the row or one of
 * its children.
 */
using System.Drawing;
using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class PaymentHistoryListItem : DXControl, IDXListBoxItem<ClientPaymentHistory>
    {
        #region Scene

        public GameScene Scene { get; }

        #endregion

        #region Item
        
        private ClientPaymentHistory _item;

        public ClientPaymentHistory Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }

        #endregion

        #region Selected

        private bool _selected;

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        #endregion

        /// <summary>
        /// When false, the row never highlights.
        /// </summary>
        public bool CanUpdateColour
        {
            get; set;
        } = true;

        public DXLabelControl PaymentDateLabel;
        public DXLabelControl PaymentAmountLabel;
        public DXLabelControl MethodLabel;

        /// <summary>
        /// Only the date caption and the date box are styled in full. The other captions and boxes
        /// copy them with CopyFrom and then change their text key and X. Each X sits 10 pixels past
        /// the previous control's right edge, so the build order sets the layout.
        /// </summary>
        public PaymentHistoryListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 50;

            DXLabelControl dateLabel = new DXLabelControl(this)
            {
                X = 20,
                Y = 10,
                TranslationKey = LanguageKey.Date,
                Height = 25,
                TextYPivot = 0.5f,
                TextYPercent = 0.5f,
                TextX = 5f,
                IsInteractable = false
            };

            PaymentDateLabel = new DXLabelControl(this)
            {
                X = dateLabel.Area.Right + 10,
                Y = dateLabel.Y,
                Height = dateLabel.Height,
                Width = 100,
                BackColour = Color.Black,
                BorderColour = Color.Gray,
                TextYPivot = 0.5f,
                TextYPercent = 0.5f,
                TextX = 5f,
                IsInteractable = false
            };
            
            DXLabelControl totalLabel = new DXLabelControl(this);
            totalLabel.CopyFrom(dateLabel);
            totalLabel.TranslationKey = LanguageKey.Total;
            totalLabel.X = PaymentDateLabel.Area.Right + 10;
            
            PaymentAmountLabel = new DXLabelControl(this);
            PaymentAmountLabel.CopyFrom(PaymentDateLabel);
            PaymentAmountLabel.X = totalLabel.Area.Right + 10;
            // Set before MethodLabel copies this label, so MethodLabel ends up 100 pixels wider
            // than this 85.
            PaymentAmountLabel.Width = 85;
            
            DXLabelControl methodLabel = new DXLabelControl(this);
            methodLabel.CopyFrom(dateLabel);
            methodLabel.TranslationKey = LanguageKey.Method;
            methodLabel.X = PaymentAmountLabel.Area.Right + 10;
            
            MethodLabel = new DXLabelControl(this);
            MethodLabel.CopyFrom(PaymentAmountLabel);
            MethodLabel.X = methodLabel.Area.Right + 10;
            MethodLabel.Width += 100;
        }

        /// <summary>
        /// With no item the labels are left as they are. The date uses the short date form, and the
        /// amount gets two decimals after a pound sign, so 12.5 shows as £ 12.50.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Item == null) return;

            PaymentDateLabel.Text = Item.PaymentDate.ToShortDateString();
            PaymentAmountLabel.Text = $"£ {Item.Amount:n2}";
            MethodLabel.Text = Item.Method;
        }

        /// <summary>
        /// Clears the colour when there is no item or colouring is turned off. Otherwise the row is
        /// highlighted when the control under the pointer is this row or any control inside it.
        /// </summary>
        private void UpdateColour()
        {
            if (Item == null || !CanUpdateColour)
            {
                BackColour = Color.Empty;
                return;
            }

            if (Manager.MouseControl == this || IsParentOf(Manager.MouseControl))
            {
                BackColour = Color.FromArgb(64, 32, 32);
                return;
            }

            BackColour = Color.Empty;
        }

        /// <summary>
        /// Entering, leaving, gaining focus and losing focus all recompute the colour from where
        /// the pointer currently is.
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

        /// <summary>
        /// Changes to Item made through SetProperty arrive here by name and refresh the labels;
        /// other properties trigger nothing extra.
        /// </summary>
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
