using System.Drawing;
using System.Windows.Forms;

namespace DXLibrary.Controls;

/// <summary>
/// A framed window: Header (with Title and CloseButton) on top, Footer at the bottom, ClientArea
/// between them for the content. It is dragged by any part that is not a control of its own, is
/// centred in its parent until placed, and while Modal takes all input from the scene.
/// </summary>
public class DXWindowControl : DXControl
{
    private const int HeaderHeight = 28, FooterHeight = 40, BorderSize = 3;

    public DXImageControl Border { get; }
    public DXControl Header { get; }
    public DXControl Footer { get; }
    public DXControl ClientArea { get; }
    public DXLabelControl Title { get; }
    public DXButtonControl CloseButton { get; set; }

    public bool Modal { get; set; }

    /// <summary>True until the window is given a place of its own on that axis.</summary>
    private bool _centredX = true, _centredY = true, _centring;
    private SizeF _centredSize;

    public DXWindowControl(DXControl parent) : base(parent)
    {
        BackColour = Color.FromArgb(16, 16, 16);
        BorderColour = DXButtonControl.FrameColour;
        CanMove = true;
        CanSort = true;
        IsLayer = true;

        Border = new DXImageControl(this)
        {
            WidthPercent = 1F,
            HeightPercent = 1F,
            IsInteractable = false,
        };

        Header = new DXControl(this)
        {
            WidthPercent = 1F,
            Height = HeaderHeight,
            PassThrough = true,
        };

        Title = new DXLabelControl(Header)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            YPercent = 0.5F,
            YPivot = 0.5F,
            FontSize = 10F,
            FontStyle = FontStyle.Bold,
            FontColour = Color.FromArgb(198, 166, 99),
            IsInteractable = false,
        };

        Footer = new DXControl(this)
        {
            WidthPercent = 1F,
            YPercent = 1F,
            YPivot = 1F,
            Height = FooterHeight,
            PassThrough = true,
        };

        ClientArea = new DXControl(this)
        {
            X = BorderSize,
            WidthPercent = 1F,
            Width = -BorderSize * 2,
            HeightPercent = 1F,
            PassThrough = true,
        };

        CloseButton = new DXButtonControl(this)
        {
            XPercent = 1F,
            XPivot = 1F,
            X = -BorderSize - 2,
            Y = (HeaderHeight - 20) / 2,
            Width = 20,
            Height = 20,
            Text = "X",
            Hint = "Close",
        };
        CloseButton.MouseClick += (_, _) => Hide();

        Header.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IsVisible)) UpdateClientArea(); };
        Footer.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IsVisible)) UpdateClientArea(); };

        UpdateClientArea();
        SetClientSize(300, 200);
    }

    /// <summary>Sizes the client area to the header and footer that are shown.</summary>
    private void UpdateClientArea()
    {
        if (ClientArea == null) return;

        float top = Header.IsVisible ? HeaderHeight : BorderSize;
        float bottom = Footer.IsVisible ? FooterHeight : BorderSize;
        ClientArea.Y = top;
        ClientArea.Height = -(top + bottom);
    }

    private float ChromeWidth => BorderSize * 2;
    private float ChromeHeight => (Header.IsVisible ? HeaderHeight : BorderSize) + (Footer.IsVisible ? FooterHeight : BorderSize);

    /// <summary>Sizes the window so its client area is width by height.</summary>
    public void SetClientSize(float width, float height)
    {
        Width = width + ChromeWidth;
        Height = height + ChromeHeight;
    }

    /// <summary>Fits the client area's width to its content plus padding, at least minimumWidth.</summary>
    public void AutoSetClientWidth(float padding = 10, float minimumWidth = 0)
    {
        Width = (float)Math.Ceiling(Math.Max(minimumWidth, ClientArea.ContentSize(padding).Width)) + ChromeWidth;
    }

    public void AutoSetClientHeight(float padding = 10, float minimumHeight = 0)
    {
        Height = (float)Math.Ceiling(Math.Max(minimumHeight, ClientArea.ContentSize(padding).Height)) + ChromeHeight;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        switch (propertyName)
        {
            case nameof(Area):
                if (Area.Size != _centredSize) Centre();
                break;
            case nameof(Parent):
                Centre();
                break;
        }
    }

    /// <summary>Any placement given to the window (even the value it already has) ends its centring on that axis.</summary>
    protected override void OnLayoutAssigned(string propertyName)
    {
        base.OnLayoutAssigned(propertyName);
        if (_centring) return;

        switch (propertyName)
        {
            case nameof(X):
            case nameof(XPercent):
            case nameof(XPivot):
                if (!_centredX) break;
                _centredX = false;
                // Anchored by percent or pivot instead: the centring offset is dropped.
                if (propertyName != nameof(X)) X = 0;
                break;
            case nameof(Y):
            case nameof(YPercent):
            case nameof(YPivot):
                if (!_centredY) break;
                _centredY = false;
                if (propertyName != nameof(Y)) Y = 0;
                break;
        }
    }

    public override void ResolutionChanged()
    {
        base.ResolutionChanged();
        Centre();
    }

    private void Centre()
    {
        if (!(_centredX || _centredY) || _centring || Parent == null || ClientArea == null) return;

        _centring = true;
        _centredSize = Area.Size;
        if (_centredX) X = (int)((Parent.Area.Width - Area.Width) / 2);
        if (_centredY) Y = (int)((Parent.Area.Height - Area.Height) / 2);
        _centring = false;
    }

    public override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);

        if (e.Handled || e.KeyCode != Keys.Escape || CloseButton is not { IsVisible: true, FinalEnabled: true }) return;

        CloseButton.InvokeMouseClick();
        e.Handled = true;
    }
}
