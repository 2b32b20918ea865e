/*
 * Builds the store tab's controls and wires them together. The name box, the category list and the
 * horizontal scroll bar each report their changes to their own handler in this class, and those
 * handlers drive the item panels inside StoreList. The starting category is chosen only after
 * every control and handler is in place.
 */
using DXLibrary.Controls;
using Shared.Enums;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    public partial class GameStoreWindow
    {
        /// <summary>
        /// The store tab: categories and a name search on the left, and the store items as
        /// panels two high, scrolled sideways a column at a time. Ten panels are made so a
        /// column scrolled part way in is still filled.
        /// </summary>
        private void CreateStorePage()
        {
            StorePage = new DXTabPageControl(TabControl)
            {
                ButtonTranslationKey = LanguageKey.GameStore,
            };

            DXLabelControl searchLabel = new DXLabelControl(StorePage)
            {
                X = 10,
                Y = 15,
                TranslationKey = LanguageKey.Search,
            };

            ItemNameSearchEdit = new DXTextBoxControl(StorePage)
            {
                X = 10,
                Y = searchLabel.Area.Bottom + 5,
                Width = 150,
                Height = 25,
            };
            // The handler is attached to PropertyChanged, so it is called for every property
            // change on the text box, not only for edits to the text.
            ItemNameSearchEdit.PropertyChanged += ItemNameSearchEdit_PropertyChanged;

            CategoryBox = new DXListBoxControl<StoreCategory>(StorePage)
            {
                X = 10,
                Y = ItemNameSearchEdit.Area.Bottom + 10,
                Width = 150,
                Height = 300,
            };
            // Lists every StoreCategory value, All included, in order of the values' underlying
            // numbers.
            CategoryBox.AddItems(Enum.GetValues(typeof(StoreCategory)).Cast<StoreCategory>());
            CategoryBox.PropertyChanged += CategoryBox_PropertyChanged;

            // StoreList sits 10 pixels to the right of the category list. ClipControls keeps
            // panels placed past its edges from drawing outside it.
            StoreList = new DXControl(StorePage)
            {
                X = CategoryBox.Area.Right + 10,
                Y = 5,
                Width = 650,
                Height = 400,
                ClipControls = true,
                BorderColour = Color.FromArgb(99, 99, 99),
            };

            // The panels are made once, here, as children of StoreList. The same ten are reused
            // for every category and search.
            for (int i = 0; i < 10; i++)
                ItemPanels.Add(new GameStoreItemControl(StoreList, Scene));

            // The scroll bar sits 5 pixels under StoreList with the same X and Width, so it spans
            // exactly the list above it.
            StoreListScrollBar = new DXScrollBarControl(StorePage, Orientation.Horizontal)
            {
                X = StoreList.X,
                Y = StoreList.Area.Bottom + 5,
                Width = StoreList.Width,
                Height = DXScrollBarControl.DefaultSize,
            };
            StoreListScrollBar.PropertyChanged += Offset_PropertyChanged;

            CategoryBox.SelectedItem = StoreCategory.All;
        }
    }
}
