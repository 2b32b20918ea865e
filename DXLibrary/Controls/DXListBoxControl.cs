using System.Drawing;
using System.Windows.Forms;

namespace DXLibrary.Controls;

/// <summary>A row of a list box: the list sets Item to the entry it shows and Selected when that entry is the selection.</summary>
public interface IDXListBoxItem<T>
{
    T Item { get; set; }
    bool Selected { get; set; }
}

/// <summary>
/// A scrolling list. Rows are made by the factory (a label showing ToString() when none is given)
/// only for the entries in view: from CurrentIndex (the scroll bar's Value) down to the list's
/// height. Entries are ItemsList, or ItemsArray in ArrayMode (where an entry may be null until
/// it arrives). Clicking a row selects its entry while CanSelect.
/// </summary>
public class DXListBoxControl<T> : DXControl
{
    private readonly Func<DXControl, IDXListBoxItem<T>> _createItem;
    private readonly List<IDXListBoxItem<T>> _rows = new();

    public DXScrollBarControl ScrollBar { get; }

    public List<T> ItemsList { get; } = new();

    public bool ArrayMode { get; set; }
    public T[] ItemsArray { get => _ItemsArray; set { _ItemsArray = value ?? Array.Empty<T>(); UpdateScrollBar(); } }
    private T[] _ItemsArray = Array.Empty<T>();

    public IReadOnlyList<T> Items => ArrayMode ? ItemsArray : ItemsList;

    public int Count => Items.Count;

    public T this[int index] => Items[index];

    public bool CanSelect { get; set; } = true;

    /// <summary>Rows span the list's width (less the scroll bar).</summary>
    public bool FullItemWidth { get; set; }

    public T SelectedItem
    {
        get => _SelectedItem;
        set
        {
            if (!SetProperty(ref _SelectedItem, value)) return;
            foreach (IDXListBoxItem<T> row in _rows)
                row.Selected = IsSelected(row.Item);
        }
    }
    private T _SelectedItem;

    /// <summary>The first entry in view.</summary>
    public int CurrentIndex => (int)ScrollBar.Value;

    /// <summary>How many rows fit in the list.</summary>
    public int DisplayCount { get; private set; } = 1;

    public DXListBoxControl(DXControl parent, Func<DXControl, IDXListBoxItem<T>> createItem = null) : base(parent)
    {
        _createItem = createItem ?? (list => new DXListBoxLabelItem<T>(list));
        BorderColour = DXButtonControl.FrameColour;
        ClipControls = true;

        ScrollBar = new DXScrollBarControl(this, Orientation.Vertical) { MaxValue = 0 };
        ScrollBar.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ScrollBar.Value)) UpdateDisplay(); };
    }

    private bool IsSelected(T item) => item != null && EqualityComparer<T>.Default.Equals(item, SelectedItem);

    public void AddItem(T item)
    {
        ItemsList.Add(item);
        UpdateScrollBar();
    }

    public void AddItems(IEnumerable<T> items)
    {
        ItemsList.AddRange(items);
        UpdateScrollBar();
    }

    public void RemoveItem(params T[] items)
    {
        foreach (T item in items)
        {
            ItemsList.Remove(item);
            if (IsSelected(item) && !ItemsList.Contains(item)) SelectedItem = default;
        }
        UpdateScrollBar();
    }

    public void ClearItems()
    {
        ItemsList.Clear();
        ItemsArray = Array.Empty<T>();
        SelectedItem = default;
        ScrollBar.Value = 0;
        UpdateScrollBar();
    }

    /// <summary>Fits the scroll bar to the entries and the rows in view, then refreshes the rows.</summary>
    public void UpdateScrollBar()
    {
        ScrollBar.VisibleValue = DisplayCount;
        ScrollBar.MaxValue = Count;
        ScrollBar.IsVisible = Count > DisplayCount;
        UpdateDisplay();
    }

    private bool _updating;

    /// <summary>Shows the entries from CurrentIndex in the rows, making rows as the height needs.</summary>
    public void UpdateDisplay()
    {
        if (_updating || ScrollBar == null) return;
        _updating = true;
        try
        {
            float y = 0;
            int shown = 0;

            for (int i = 0; ; i++)
            {
                int index = CurrentIndex + i;
                bool inView = index < Count && y < Area.Height;
                if (!inView && i >= _rows.Count) break;

                if (i >= _rows.Count)
                {
                    IDXListBoxItem<T> created = _createItem(this);
                    DXControl control = (DXControl)created;
                    control.Parent = this;
                    control.MouseClick += (_, _) => Select(created);
                    _rows.Add(created);
                    ScrollBar.BringToFront();
                }

                IDXListBoxItem<T> row = _rows[i];
                DXControl rowControl = (DXControl)row;

                if (!inView)
                {
                    rowControl.IsVisible = false;
                    row.Item = default;
                    row.Selected = false;
                    continue;
                }

                if (FullItemWidth)
                {
                    rowControl.WidthPercent = 0;
                    rowControl.Width = Area.Width - (ScrollBar.IsVisible ? ScrollBar.Area.Width : 0) - rowControl.X;
                }

                // A row given the entry it already shows (or still waits for) is still redrawn, shown, as the entry may have changed.
                rowControl.IsVisible = true;
                if (EqualityComparer<T>.Default.Equals(row.Item, this[index])) rowControl.RaisePropertyChanged(nameof(row.Item));
                else row.Item = this[index];
                row.Selected = IsSelected(row.Item);
                rowControl.Y = y;
                y += rowControl.Area.Height;
                if (y <= Area.Height) shown++;
            }

            int rowHeight = _rows.Count > 0 ? Math.Max(1, (int)((DXControl)_rows[0]).Area.Height) : 0;
            int fit = rowHeight > 0 ? Math.Max(1, (int)(Area.Height / rowHeight)) : 1;
            int displayCount = Math.Max(fit, shown);
            if (displayCount != DisplayCount)
            {
                DisplayCount = displayCount;
                ScrollBar.VisibleValue = DisplayCount;
                ScrollBar.IsVisible = Count > DisplayCount;
            }
        }
        finally
        {
            _updating = false;
        }
    }

    private void Select(IDXListBoxItem<T> row)
    {
        if (!CanSelect || !FinalEnabled || row.Item == null) return;
        SelectedItem = row.Item;
    }

    public override bool HasMouseWheel() => true;

    public override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        ScrollBar.DoMouseWheel(e);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == nameof(Area) && ScrollBar != null)
            UpdateScrollBar();
    }
}

/// <summary>The row a list box makes when given no factory: the entry's text.</summary>
public class DXListBoxLabelItem<T> : DXLabelControl, IDXListBoxItem<T>
{
    public T Item { get => _Item; set => SetProperty(ref _Item, value); }
    private T _Item;

    public bool Selected { get => _Selected; set => SetProperty(ref _Selected, value); }
    private bool _Selected;

    public DXListBoxLabelItem(DXControl parent) : base(parent)
    {
        Height = 18;
        TextX = 3;
        TextYPercent = 0.5F;
        TextYPivot = 0.5F;

        // The first entry may equal default(T) (an enum's first value), which sets Item without a change.
        ShowItem();
    }

    private void ShowItem()
    {
        Text = Item is Enum e && Manager?.GetEnumDescription != null ? Manager.GetEnumDescription(e) : Item?.ToString() ?? string.Empty;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Item):
                ShowItem();
                break;
            case nameof(Selected):
                BackColour = Selected ? Color.FromArgb(128, 64, 64) : Color.Empty;
                break;
        }
    }

    public override void OnMouseEnter()
    {
        base.OnMouseEnter();
        if (!Selected) BackColour = Color.FromArgb(64, 32, 32);
    }

    public override void OnMouseLeave()
    {
        base.OnMouseLeave();
        if (!Selected) BackColour = Color.Empty;
    }
}
