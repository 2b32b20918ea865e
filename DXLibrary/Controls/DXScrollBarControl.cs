using System.Drawing;
using System.Windows.Forms;

namespace DXLibrary.Controls;

/// <summary>
/// A scroll bar (or, with VisibleValue 0, a slider): Value runs from MinValue to MaxValue less
/// VisibleValue. The arrow buttons and the wheel step it, clicking the track jumps to the place,
/// and the thumb can be dragged.
/// </summary>
public class DXScrollBarControl : DXControl
{
    public const int DefaultSize = 15;

    public Orientation Orientation { get; }

    public float MinValue { get => _MinValue; set { if (SetProperty(ref _MinValue, value)) Value = _Value; } }
    private float _MinValue;

    public float MaxValue { get => _MaxValue; set { if (SetProperty(ref _MaxValue, value)) Value = _Value; } }
    private float _MaxValue = 100;

    /// <summary>How much of the range is shown at once (rows of a list, pixels of a panel).</summary>
    public float VisibleValue { get => _VisibleValue; set { if (SetProperty(ref _VisibleValue, value)) Value = _Value; } }
    private float _VisibleValue;

    /// <summary>The largest value: the last page starts here.</summary>
    private float TopValue => Math.Max(MinValue, MaxValue - VisibleValue);

    public float Value
    {
        get => _Value;
        set => SetProperty(ref _Value, Math.Max(MinValue, Math.Min(TopValue, value)));
    }
    private float _Value;

    /// <summary>The step of the arrow buttons and of one wheel notch (a tenth of the view unless set).</summary>
    public float Change
    {
        get => _Change > 0 ? _Change : Math.Max(1, (int)(VisibleValue / 10));
        set => _Change = value;
    }
    private float _Change;

    private readonly DXButtonControl UpButton, DownButton, PositionBar;

    private bool _dragging;

    public DXScrollBarControl(DXControl parent, Orientation orientation) : base(parent)
    {
        Orientation = orientation;
        BackColour = Color.FromArgb(24, 24, 24);

        bool vertical = orientation == Orientation.Vertical;

        if (vertical)
        {
            XPercent = 1F;
            XPivot = 1F;
            HeightPercent = 1F;
            Width = DefaultSize;
        }
        else
        {
            WidthPercent = 1F;
            Height = DefaultSize;
        }

        UpButton = new DXButtonControl(this) { Width = DefaultSize, Height = DefaultSize, Text = vertical ? "^" : "<" };
        UpButton.MouseClick += (_, _) => Value -= Change;

        DownButton = new DXButtonControl(this)
        {
            Width = DefaultSize,
            Height = DefaultSize,
            XPercent = vertical ? 0 : 1F,
            XPivot = vertical ? 0 : 1F,
            YPercent = vertical ? 1F : 0,
            YPivot = vertical ? 1F : 0,
            Text = vertical ? "v" : ">",
        };
        DownButton.MouseClick += (_, _) => Value += Change;

        PositionBar = new DXButtonControl(this) { Width = DefaultSize, Height = DefaultSize };
        PositionBar.MouseDown += (_, _) => _dragging = true;
        PositionBar.MouseUp += (_, _) => _dragging = false;
        PositionBar.LostFocus += (_, _) => _dragging = false;
        PositionBar.MouseMove += (_, e) => { if (_dragging) MoveTo(e.Location); };

        UpdateBar();
    }

    /// <summary>Scrolls by one step per wheel notch, up for a positive delta.</summary>
    public void DoMouseWheel(MouseEventArgs e)
    {
        Value -= Math.Sign(e.Delta) * Change;
    }

    public override bool HasMouseWheel() => true;

    public override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        DoMouseWheel(e);
    }

    public override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (e.Button == MouseButtons.Left) MoveTo(e.Location);
    }

    /// <summary>Sets Value from a window point on the track.</summary>
    private void MoveTo(Point location)
    {
        RectangleF area = DisplayArea;
        SizeF scale = DisplayScale;
        bool vertical = Orientation == Orientation.Vertical;

        float track = TrackLength;
        if (track <= 0) return;

        float along = vertical ? (location.Y - area.Y) / scale.Height : (location.X - area.X) / scale.Width;
        float fraction = (along - DefaultSize - DefaultSize / 2F) / track;
        Value = MinValue + (float)Math.Round(fraction * (TopValue - MinValue));
    }

    private float TrackLength => (Orientation == Orientation.Vertical ? Area.Height : Area.Width) - DefaultSize * 3;

    private void UpdateBar()
    {
        if (PositionBar == null) return;

        float fraction = TopValue == MinValue ? 0 : (Value - MinValue) / (TopValue - MinValue);
        float position = DefaultSize + Math.Max(0, TrackLength) * fraction;

        if (Orientation == Orientation.Vertical) PositionBar.Y = position;
        else PositionBar.X = position;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Value):
            case nameof(MinValue):
            case nameof(MaxValue):
            case nameof(VisibleValue):
            case nameof(Area):
                UpdateBar();
                break;
        }
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        if (control is not DXScrollBarControl bar) return;

        _MinValue = bar.MinValue;
        _MaxValue = bar.MaxValue;
        _VisibleValue = bar.VisibleValue;
        Value = bar.Value;
        UpdateBar();
    }
}
