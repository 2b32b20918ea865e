using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Envir;

namespace DXLibrary.Controls;

/// <summary>
/// A clickable image (Index, the next image when hovered and the one after when pressed) or, with
/// no Index, a framed box; Label shows its text centred. A click plays the manager's button sound.
/// A TranslationKey on a button gives its hint; LabelTranslationKey gives its text.
/// </summary>
public class DXButtonControl : DXImageControl
{
    internal static readonly Color FlatColour = Color.FromArgb(48, 42, 32), HoverColour = Color.FromArgb(72, 62, 45), SelectedColour = Color.FromArgb(110, 90, 55),
        PressedColour = Color.FromArgb(30, 26, 20), FrameColour = Color.FromArgb(198, 166, 99);

    public DXLabelControl Label { get; }

    public override string Text
    {
        get => Label.Text;
        set => Label.Text = value;
    }

    public Enum LabelTranslationKey
    {
        get => Label.TranslationKey;
        set => Label.TranslationKey = value;
    }

    /// <summary>Drawn as pressed, for toggles and the tab of the shown page.</summary>
    public bool IsSelected { get => _IsSelected; set => SetProperty(ref _IsSelected, value); }
    private bool _IsSelected;

    private bool IsHovered => Manager?.MouseControl == this;
    private bool IsPressed => Manager?.FocusControl == this && Control.MouseButtons.HasFlag(MouseButtons.Left) && IsHovered;

    public DXSound Sound { get; set; }

    public DXButtonControl(DXControl parent) : base(parent)
    {
        // Kept until an image gives the button its size, so a button whose art is missing can still be clicked.
        SetDefaultSize(60, 22);

        Label = new DXLabelControl(this)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            YPercent = 0.5F,
            YPivot = 0.5F,
            IsInteractable = false,
        };
        Label.PropertyChanged += (_, e) =>
        {
            // A framed button with no set width grows to its caption.
            if (e.PropertyName == nameof(Area) && !WidthSet && !TryGetImage(Index, out DXImage _))
                SetDefaultSize(Math.Max(60, Label.Area.Width + 10), Height);
        };
    }

    public override void OnMouseClick(MouseEventArgs e)
    {
        if (!FinalEnabled) return;
        (Sound ?? Manager?.DefaultButtonSound)?.Play();
        base.OnMouseClick(e);
    }

    protected override int DrawIndex
    {
        get
        {
            if (Index < 0 || !FinalEnabled) return Index;
            int index = IsPressed || IsSelected ? Index + 2 : IsHovered ? Index + 1 : Index;
            return TryGetImage(index, out DXImage _) ? index : Index;
        }
    }

    public override void Draw()
    {
        if (Index >= 0 && TryGetImage(Index, out DXImage _))
        {
            base.Draw();
            return;
        }

        Color back = !FinalEnabled || IsPressed ? PressedColour : IsSelected ? SelectedColour : IsHovered ? HoverColour : FlatColour;
        FillRectangle(new RectangleF(0, 0, Area.Width, Area.Height), back);
        FillRectangle(new RectangleF(0, 0, Area.Width, 1), FrameColour);
        FillRectangle(new RectangleF(0, Area.Height - 1, Area.Width, 1), FrameColour);
        FillRectangle(new RectangleF(0, 0, 1, Area.Height), FrameColour);
        FillRectangle(new RectangleF(Area.Width - 1, 0, 1, Area.Height), FrameColour);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName is nameof(IsEnabled) or nameof(FinalEnabled))
            Label?.DirtyTexture();
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        if (control is not DXButtonControl button) return;

        Label.CopyFrom(button.Label);
        Label.Parent = this;
        Label.TranslationKey = button.Label.TranslationKey;
        Label.Text = button.Label.Text;
        Sound = button.Sound;
    }
}

/// <summary>A tick box: CheckImage (at the right unless moved) with Label beside it; a click flips Checked while CanCheck.</summary>
public class DXCheckControl : DXControl
{
    public DXLabelControl Label { get; }
    public DXImageControl CheckImage { get; }

    public bool Checked { get => _Checked; set => SetProperty(ref _Checked, value); }
    private bool _Checked;

    /// <summary>False: clicks do not change Checked (the owner sets it).</summary>
    public bool CanCheck { get; set; } = true;

    public override string Text
    {
        get => Label.Text;
        set => Label.Text = value;
    }

    public Enum LabelTranslationKey
    {
        get => Label.TranslationKey;
        set => Label.TranslationKey = value;
    }

    public DXCheckControl(DXControl parent) : base(parent)
    {
        Label = new DXLabelControl(this)
        {
            YPercent = 0.5F,
            YPivot = 0.5F,
            IsInteractable = false,
        };
        Label.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Area)) FitSize(); };

        CheckImage = new CheckBox(this)
        {
            Width = 12,
            Height = 12,
            XPercent = 1F,
            XPivot = 1F,
            YPercent = 0.5F,
            YPivot = 0.5F,
            IsInteractable = false,
        };

        FitSize();
    }

    /// <summary>Auto-sized check boxes fit the label and the box.</summary>
    private void FitSize()
    {
        if (CheckImage == null) return;

        bool widthSet = WidthSet, heightSet = HeightSet;
        float labelWidth = string.IsNullOrEmpty(Label.Text) ? 0 : Label.Area.Width + 5;
        if (!widthSet) Width = labelWidth + CheckImage.Area.Width;
        if (!heightSet) Height = Math.Max(Label.Area.Height, CheckImage.Area.Height);
        WidthSet = widthSet;
        HeightSet = heightSet;
    }

    public override void OnMouseClick(MouseEventArgs e)
    {
        if (!FinalEnabled) return;
        if (CanCheck) Checked = !Checked;
        Manager?.DefaultButtonSound?.Play();
        base.OnMouseClick(e);
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        if (control is not DXCheckControl check) return;

        CheckImage.CopyFrom(check.CheckImage);
        Label.CopyFrom(check.Label);
        CanCheck = check.CanCheck;
    }

    private class CheckBox : DXImageControl
    {
        public CheckBox(DXCheckControl parent) : base(parent)
        {
            BorderColour = DXButtonControl.FrameColour;
            BackColour = Color.FromArgb(24, 24, 24);
        }

        public override void Draw()
        {
            base.Draw();
            if (Parent is DXCheckControl { Checked: true } check)
                FillRectangle(new RectangleF(3, 3, Area.Width - 6, Area.Height - 6), check.FinalEnabled ? Color.Gold : Color.Gray);
        }
    }
}
