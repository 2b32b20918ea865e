using DXLibrary.Controls;
using Shared.Enums;
using Shared.Models;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Game.Scenes.Game
{
    /// <summary>
    /// Cell numbers of the inspect window's equipment grid, one per worn slot it lays out.
    /// </summary>
    public enum Equipment
    {
        Weapon,
        Shield,
        RingL,
        RingR,
        Necklace,
        BraceletL,
        BraceletR,
        ShoulderL,
        ShoulderR,
        Boots,
        Stone,
        Tattoo,
        Belt,
        Helmet,
        Armour,
        Mount,
        Medal,
    }

    /// <summary>
    /// A grid of item cells showing Items. GridLength cells are made, GridWidth to a row, and
    /// GridHeight rows show at a time; the scroll bar moves through the rest. Each cell shows the
    /// item whose Slot is the cell's Slot, or, in ListMode and AutoSort, the items in list (or
    /// sorted) order. The grid registers itself in the scene's AllGrids until it is disposed.
    /// </summary>
    public class ItemGridControl : DXControl
    {
        /// <summary>
        /// Distance from one cell to the next: a 40 pixel cell and a 1 pixel gap.
        /// </summary>
        public const int CellSize = 41;

        public GameScene Scene { get; }

        public List<UserItem> Items { get; } = new List<UserItem>();

        public List<ItemCellControl> Cells { get; } = new List<ItemCellControl>();

        public ItemCellControl this[int index] => Cells[index];

        public ItemCellControl this[Equipment cell] => Cells[(int)cell];

        public DXControl GridBorder { get; }

        public DXScrollBarControl ScrollBar { get; }

        public GridType GridType
        {
            get;
            set => SetProperty(ref field, value);
        }

        public int GridWidth
        {
            get;
            set => SetProperty(ref field, value);
        }

        public int GridHeight
        {
            get;
            set => SetProperty(ref field, value);
        }

        public int GridLength
        {
            get;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// When off, the cells keep the places the owner gives them and the scroll bar is unused.
        /// </summary>
        public bool AutoGrid
        {
            get;
            set => SetProperty(ref field, value);
        } = true;

        /// <summary>
        /// Shows the items sorted by type and name from the first cell on, whatever their slots.
        /// </summary>
        public bool AutoSort
        {
            get;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// Shows the items in list order from the first cell on, whatever their slots.
        /// </summary>
        public bool ListMode
        {
            get;
            set => SetProperty(ref field, value);
        }

        /// <summary>
        /// The grid holds copies of items that stay where they are (sell, repair, market lists);
        /// their originals are locked while listed here.
        /// </summary>
        public bool LinkedGrid { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// Marks items the user cannot use.
        /// </summary>
        public bool CheckRequirements { get; set; } = true;

        /// <summary>
        /// The gender whose item images are shown; the user's own gender until one is set.
        /// </summary>
        public MirGender DisplayGender
        {
            get => _displayGender ?? Scene.User?.Gender ?? MirGender.Male;
            set
            {
                _displayGender = value;
                UpdateDisplay();
            }
        }
        private MirGender? _displayGender;

        /// <summary>
        /// An owner that sets Width or Height keeps that size; otherwise the grid takes the size of
        /// its visible cells.
        /// </summary>
        private bool SizeGiven, Sizing;

        public ItemGridControl(DXControl parent, GameScene scene) : base(parent)
        {
            Scene = scene;

            GridBorder = new DXControl(this)
            {
                BorderColour = Color.FromArgb(99, 99, 99),
                IsInteractable = false,
            };

            ScrollBar = new DXScrollBarControl(this, Orientation.Vertical)
            {
                IsVisible = false,
            };
            ScrollBar.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == nameof(ScrollBar.Value)) LayoutCells();
            };

            SizeGiven = false;

            Scene.AllGrids.Add(this);
            OnDisposed += (o, e) => Scene.AllGrids.Remove(this);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Width):
                case nameof(Height):
                    if (!Sizing) SizeGiven = true;
                    break;
                case nameof(GridType):
                case nameof(GridLength):
                    CreateCells();
                    break;
                case nameof(GridWidth):
                case nameof(GridHeight):
                case nameof(AutoGrid):
                    LayoutCells();
                    break;
                case nameof(AutoSort):
                case nameof(ListMode):
                    // Only items move; an empty grid (one still being built) has nothing to redraw.
                    if (Items.Count > 0) UpdateDisplay();
                    break;
            }
        }

        /// <summary>
        /// Belt cells are quick cells, which count every stack of their item.
        /// </summary>
        private void CreateCells()
        {
            if (Scene == null) return;

            foreach (ItemCellControl cell in Cells)
                cell.Dispose();
            Cells.Clear();

            for (int i = 0; i < GridLength; i++)
            {
                ItemCellControl cell = GridType == GridType.Belt ? new QuickCellControl(this) : new ItemCellControl(this);
                cell.Slot = i;
                Cells.Add(cell);
            }

            // The cells stay empty until the owner fills Items and calls UpdateDisplay: a cell's
            // display reads scene windows, which may be the very window building this grid.
            LayoutCells();
        }

        private void LayoutCells()
        {
            if (Scene == null || GridWidth <= 0) return;

            int rows = (GridLength + GridWidth - 1) / GridWidth;
            int visibleRows = GridHeight > 0 ? GridHeight : rows;
            bool scrolls = AutoGrid && rows > visibleRows;

            ScrollBar.MaxValue = rows;
            ScrollBar.VisibleValue = visibleRows;
            ScrollBar.IsVisible = scrolls;

            int firstRow = scrolls ? Math.Max(0, Math.Min((int)ScrollBar.Value, rows - visibleRows)) : 0;

            if (AutoGrid)
            {
                for (int i = 0; i < Cells.Count; i++)
                {
                    int row = i / GridWidth - firstRow;
                    Cells[i].X = (i % GridWidth) * CellSize;
                    Cells[i].Y = row * CellSize;
                    Cells[i].IsVisible = row >= 0 && row < visibleRows;
                }
            }

            int width = Math.Min(GridWidth, Math.Max(GridLength, 1)) * CellSize - 1;
            int height = visibleRows * CellSize - 1;

            GridBorder.Width = width;
            GridBorder.Height = height;

            ScrollBar.X = width + 2;
            ScrollBar.Height = height;

            if (SizeGiven) return;

            Sizing = true;
            Width = width + (scrolls ? ScrollBar.Width + 2 : 0);
            Height = height;
            Sizing = false;
        }

        /// <summary>
        /// The item's image: its alternate image when one exists and the grid shows a female.
        /// No item gives -1 (nothing drawn).
        /// </summary>
        public int GetImage(UserItem item)
        {
            if (item?.Info == null) return -1;

            return DisplayGender == MirGender.Female && item.Info.AlternateImage > 0 ? item.Info.AlternateImage : item.Info.DefaultImage;
        }

        /// <summary>
        /// Puts each item in its cell, marks the selected one, and shows the image of a selection
        /// taken from this grid beside the cursor.
        /// </summary>
        public void UpdateDisplay()
        {
            if (Scene == null) return;

            IList<UserItem> ordered = null;
            if (ListMode) ordered = Items;
            else if (AutoSort) ordered = Items.OrderBy(x => x.Info?.Type).ThenBy(x => Scene.Envir.Language.GetName(x.Info)).ThenBy(x => x.Slot).ToList();

            foreach (ItemCellControl cell in Cells)
            {
                if (ordered != null)
                    cell.Item = cell.Slot < ordered.Count ? ordered[cell.Slot] : null;
                else
                    cell.Item = Items.FirstOrDefault(x => x.Slot == cell.Slot);

                cell.IsSelected = cell.Item != null && Scene.SelectedItem?.Grid == this && Scene.SelectedItem.Item == cell.Item;
                cell.UpdateDisplay();
            }

            if (Scene.SelectedItemImage == null) return;

            if (Scene.SelectedItem?.Grid == this)
            {
                Scene.SelectedItemImage.Library = Scene.Envir.GetLibrary(DXImageFile.Items);
                Scene.SelectedItemImage.Index = GetImage(Scene.SelectedItem.Item);
                Scene.SelectedItemImage.IsVisible = true;
            }
            else if (Scene.SelectedItem == null)
                Scene.SelectedItemImage.IsVisible = false;
        }

        public override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            ScrollBar.DoMouseWheel(e);
        }

        public override bool HasMouseWheel() => ScrollBar.IsVisible;
    }
}
