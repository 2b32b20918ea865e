/*
 * Shows one collection as a row: a name line, up to five target slots and the stat bonus the
 * collection grants. UpdateDisplay builds the name from the first target's item and from any item
 * set that contains every target. It then hands targets to the five CollectionItemControl slots
 * and formats the bonus, coloured by completion. Setting Item triggers UpdateDisplay and a
 * background refresh; hover and focus changes only refresh the background.
 */
using DXLibrary.Controls;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using System.Drawing;
using System.Linq;

namespace Game.Scenes.Game
{
    public class CollectionInfoListItem : DXControl, IDXListBoxItem<CollectionInfo>
    {
        #region Properties
        public GameScene Scene { get; }

        #region Item

        private CollectionInfo _Item;
        public CollectionInfo Item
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

        /// <summary>
        /// There are exactly five slots, so a collection with more targets shows only its first
        /// five.
        /// </summary>
        public CollectionItemControl Slot1, Slot2, Slot3, Slot4, Slot5;

        public DXLabelControl NameLabel;
        public DXLabelControl StatLabel;

        #endregion

        #region Constructor
        public CollectionInfoListItem(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            Height = 90;

            NameLabel = new DXLabelControl(this)
            {
                X = 10,
                Y = 5,
                Height = 25,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                FontColour = Color.Yellow,
                IsInteractable = false
            };

            // NameLabel ends at Y 30, so the slots start at Y 35. Each 40-wide slot begins 5
            // pixels after the previous one's right edge, placing the slots at X 10, 55, 100, 145
            // and 190.
            Slot1 = new CollectionItemControl(this, scene)
            {
                X = 10,
                Y = NameLabel.Area.Bottom + 5,
            };

            Slot2 = new CollectionItemControl(this, scene)
            {
                X = Slot1.Area.Right + 5,
                Y = Slot1.Area.Top
            };

            Slot3 = new CollectionItemControl(this, scene)
            {
                X = Slot2.Area.Right + 5,
                Y = Slot1.Area.Top
            };

            Slot4 = new CollectionItemControl(this, scene)
            {
                X = Slot3.Area.Right + 5,
                Y = Slot1.Area.Top
            };

            Slot5 = new CollectionItemControl(this, scene)
            {
                X = Slot4.Area.Right + 5,
                Y = Slot1.Area.Top
            };

            // X 250 starts the bonus text after the last slot. It shares the slot row's top and
            // height, so the text is centred vertically against the slots.
            StatLabel = new DXLabelControl(this)
            {
                X = 250,
                Y = Slot5.Area.Top,
                Height = Slot5.Area.Height,
                TextYPercent = 0.5F,
                TextYPivot = 0.5F,
                FontColour = Color.Cornsilk,
                FontSize = 14F,
                FontStyle = FontStyle.Bold,
                IsInteractable = false
            };
        }
        #endregion

        #region Methods
        public void UpdateDisplay()
        {
            // For a null item or one without targets nothing is updated, so the slots and labels
            // keep what they last showed.
            if (Item == null || Item.Targets.Count == 0) return;

            // The first target with an item supplies the category name. The set is the first
            // SetInfo whose parts include every target's item: targets A and B match a set with
            // parts A, B and C, but not one with only A and C. Both names are passed to the
            // collection's name format.
            var category = Item.Targets.FirstOrDefault(x => x.Item != null)?.Item;
            var set = Scene.Envir.Context.GetItems<SetInfo>().FirstOrDefault(s => Item.Targets.All(i => s.Parts.Any(p => p.Item == i.Item)));

            NameLabel.Text = Item.CollectionName.TryFormat(Scene.Envir.Language.GetName(category), Scene.Envir.Language.GetName(set));

            // ElementAtOrDefault gives null past the end of Targets, and a slot shows only when
            // its target has an item, so surplus slots hide.
            Slot1.Target = Item.Targets.ElementAtOrDefault(0);
            Slot2.Target = Item.Targets.ElementAtOrDefault(1);
            Slot3.Target = Item.Targets.ElementAtOrDefault(2);
            Slot4.Target = Item.Targets.ElementAtOrDefault(3);
            Slot5.Target = Item.Targets.ElementAtOrDefault(4);

            Slot1.UpdateDisplay();
            Slot2.UpdateDisplay();
            Slot3.UpdateDisplay();
            Slot4.UpdateDisplay();
            Slot5.UpdateDisplay();

            // The single bonus is placed into an empty Stats so that GetHeaderValue can format it.
            Stats stats = new();
            stats.Add(Item.StatType, Item.Value);

            // Min and max variants of the paired stats are folded onto their combined type for the
            // header lookup. For example, a MaxDC bonus of 5 is stored as MaxDC, but the header is
            // requested for DC. Other types are used unchanged.
            var statType = Item.StatType switch
            {
                StatType.MinAC => StatType.AC,
                StatType.MaxAC => StatType.AC,
                StatType.MinMAC => StatType.MAC,
                StatType.MaxMAC => StatType.MAC,
                StatType.MinDC => StatType.DC,
                StatType.MaxDC => StatType.DC,
                StatType.MinMC => StatType.MC,
                StatType.MaxMC => StatType.MC,
                StatType.MinSC => StatType.SC,
                StatType.MaxSC => StatType.SC,
                _ => Item.StatType
            };

            // A null header becomes an empty label. The text is lime once the collection is
            // complete and light gray before that.
            StatLabel.Text = stats.GetHeaderValue(Scene.Envir.Language, statType) ?? string.Empty;
            StatLabel.FontColour = Item.Complete ? Color.Lime : Color.LightGray;
        }

        private void UpdateColour()
        {
            // Empty rows never highlight. Otherwise only hover gives a background, so selection
            // has no visual effect on this row.
            if (Item == null || !CanUpdateColour)
            {
                BackColour = Color.Empty;
                return;
            }

            if (Manager.MouseControl == this)
                BackColour = Color.FromArgb(64, 32, 32);
            else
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
