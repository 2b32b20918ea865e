using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Envir;
using SlimDX;

namespace DXLibrary.Controls;

/// <summary>
/// Draws image Index of Library (the manager's interface library unless set), tinted by ForeColour.
/// Unless Width/Height are set the control takes the image's size. With a Slice the image is
/// stretched to the control's size keeping its Slice-wide borders.
/// </summary>
public class DXImageControl : DXControl
{
    public DXImageLibrary Library
    {
        get => _Library ?? Manager?.InterfaceLibrary;
        set { if (SetProperty(ref _Library, value)) UpdateImageSize(); }
    }
    private DXImageLibrary _Library;

    public int Index { get => _Index; set { if (SetProperty(ref _Index, value)) UpdateImageSize(); } }
    private int _Index = -1;

    /// <summary>Draws the image at its library offset.</summary>
    public bool UseOffSet { get => _UseOffSet; set { if (SetProperty(ref _UseOffSet, value)) UpdateImageSize(); } }
    private bool _UseOffSet = true;

    /// <summary>Additive drawing, for glows and effects.</summary>
    public bool Blend { get => _Blend; set => SetProperty(ref _Blend, value); }
    private bool _Blend;

    public DXSlice Slice { get => _Slice; set => SetProperty(ref _Slice, value); }
    private DXSlice _Slice;

    public DXImageControl()
    {
    }

    public DXImageControl(DXControl parent) : base(parent)
    {
        UpdateImageSize();
    }

    public DXImageControl(DXManager manager) : base(manager)
    {
    }

    /// <summary>The index drawn this frame (buttons and animations change it).</summary>
    protected virtual int DrawIndex => Index;

    protected bool TryGetImage(int index, out DXImage image)
    {
        image = null;
        return index >= 0 && Library != null && Library.TryGetImage(index, out image) && image != null;
    }

    /// <summary>Auto-sized controls take the image's size; a control sized by a share of its parent keeps that size.</summary>
    protected void UpdateImageSize()
    {
        if (WidthSet && HeightSet) return;
        if (!TryGetImage(Index, out DXImage image)) return;

        bool widthSet = WidthSet, heightSet = HeightSet;
        if (!widthSet && WidthPercent == 0) Width = image.Width;
        if (!heightSet && HeightPercent == 0) Height = image.Height;
        WidthSet = widthSet;
        HeightSet = heightSet;
    }

    /// <summary>A control left without a size by its missing image spans its children, so a panel of controls still lays them out.</summary>
    public override void Process()
    {
        base.Process();
        if (WidthSet || HeightSet || Area.Width > 0 || Area.Height > 0 || TryGetImage(Index, out DXImage _)) return;
        SizeF content = ContentSize(0);
        SetDefaultSize(content.Width, content.Height);
    }

    public override void UpdateKeys()
    {
        if (!HasTranslationKey) return;
        Hint = GetText(TranslationKey, TranslationParameters);
    }

    public override void Draw()
    {
        base.Draw();
        DrawImage(DrawIndex, ForeColour);
    }

    /// <summary>Draws one image of the library at the control's place.</summary>
    protected void DrawImage(int index, Color colour)
    {
        var graphics = Manager?.Graphics;
        if (graphics == null || !TryGetImage(index, out DXImage image) || !image.TryGetTexture(out DXTexture texture)) return;

        float x = DrawOffset.X, y = DrawOffset.Y;
        if (UseOffSet && Slice == null)
        {
            x += image.OffsetX * DrawScale.Width;
            y += image.OffsetY * DrawScale.Height;
        }

        if (Blend) graphics.SetBlend(true, Opacity);
        else graphics.SetOpacity(Opacity);

        if (Slice == null)
        {
            float sx = DrawScale.Width, sy = DrawScale.Height;
            if (WidthSet && image.Width > 0 && UsesStretch) sx *= Area.Width / image.Width;
            if (HeightSet && image.Height > 0 && UsesStretch) sy *= Area.Height / image.Height;
            graphics.Sprite.Transform = Matrix.Scaling(sx, sy, 1F) * Matrix.Translation(x, y, 0);
            graphics.Sprite.Draw(texture, colour);
        }
        else
            DrawSliced(graphics.Sprite, texture, image.Width, image.Height, Slice, colour, x, y);

        if (Blend) graphics.SetBlend(false, 1F);
        else graphics.SetOpacity(1F);
    }

    /// <summary>False: an image larger or smaller than the control is drawn at its own size.</summary>
    protected virtual bool UsesStretch => false;

    /// <summary>Nine pieces: fixed corners, edges stretched along one axis, the middle both ways.</summary>
    private void DrawSliced(SlimDX.Direct3D9.Sprite sprite, DXTexture texture, int width, int height, DXSlice slice, Color colour, float x, float y)
    {
        float targetWidth = Area.Width, targetHeight = Area.Height;
        float[] sourceX = { 0, slice.Left, width - slice.Right, width };
        float[] sourceY = { 0, slice.Top, height - slice.Bottom, height };
        float[] destX = { 0, slice.Left, targetWidth - slice.Right, targetWidth };
        float[] destY = { 0, slice.Top, targetHeight - slice.Bottom, targetHeight };

        for (int row = 0; row < 3; row++)
            for (int col = 0; col < 3; col++)
            {
                float sw = sourceX[col + 1] - sourceX[col], sh = sourceY[row + 1] - sourceY[row];
                float dw = destX[col + 1] - destX[col], dh = destY[row + 1] - destY[row];
                if (sw <= 0 || sh <= 0 || dw <= 0 || dh <= 0) continue;

                sprite.Transform = Matrix.Scaling(dw / sw * DrawScale.Width, dh / sh * DrawScale.Height, 1F)
                                   * Matrix.Translation(x + destX[col] * DrawScale.Width, y + destY[row] * DrawScale.Height, 0);
                sprite.Draw(texture, new Rectangle((int)sourceX[col], (int)sourceY[row], (int)sw, (int)sh), colour);
            }
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        if (control is not DXImageControl image) return;

        _Library = image._Library;
        _Index = image.Index;
        _UseOffSet = image.UseOffSet;
        _Blend = image.Blend;
        _Slice = image.Slice;
    }
}

/// <summary>Plays FrameCount images from StartIndex, one every FrameInterval from AnimationStart.</summary>
public class DXAnimatedControl : DXImageControl
{
    public int StartIndex { get => _StartIndex; set => SetProperty(ref _StartIndex, value); }
    private int _StartIndex;
    public int FrameCount { get => _FrameCount; set => SetProperty(ref _FrameCount, value); }
    private int _FrameCount;
    public TimeSpan FrameInterval { get => _FrameInterval; set => SetProperty(ref _FrameInterval, value); }
    private TimeSpan _FrameInterval = TimeSpan.FromMilliseconds(100);
    /// <summary>False: the last frame stays once played.</summary>
    public bool Loop { get => _Loop; set => SetProperty(ref _Loop, value); }
    private bool _Loop;
    public DateTime AnimationStart { get => _AnimationStart; set => SetProperty(ref _AnimationStart, value); }
    private DateTime _AnimationStart;

    private int _shownFrame = -1;

    public DXAnimatedControl(DXControl parent) : base(parent)
    {
    }

    public DXAnimatedControl(DXManager manager) : base(manager)
    {
    }

    private int Frame
    {
        get
        {
            if (FrameCount <= 0 || FrameInterval <= TimeSpan.Zero || Manager == null) return 0;

            long frame = (Manager.GameTime - AnimationStart).Ticks / FrameInterval.Ticks;
            if (frame < 0) return 0;
            return (int)(Loop ? frame % FrameCount : Math.Min(frame, FrameCount - 1));
        }
    }

    protected override int DrawIndex => StartIndex + Frame;

    public override void Process()
    {
        base.Process();
        if (AnimationStart == DateTime.MinValue && Manager != null) AnimationStart = Manager.GameTime;

        // A new frame has to reach the layer this is drawn in.
        int frame = Frame;
        if (frame == _shownFrame) return;
        _shownFrame = frame;
        InvalidateLayers();
    }

    public override void CopyFrom(DXControl control)
    {
        base.CopyFrom(control);

        if (control is not DXAnimatedControl animation) return;

        _StartIndex = animation.StartIndex;
        _FrameCount = animation.FrameCount;
        _FrameInterval = animation.FrameInterval;
        _Loop = animation.Loop;
        _AnimationStart = animation.AnimationStart;
    }
}

/// <summary>
/// A bar: the image is drawn cut to Value / MaxValue along Orientation (a vertical bar fills from
/// the bottom), and Label shows Format with {0} Value, {1} MaxValue, {2} the fraction, {3} what is left.
/// </summary>
public class DXCroppedImageControl : DXImageControl
{
    public Orientation Orientation { get; }

    public double Value { get => _Value; set { if (SetProperty(ref _Value, value)) UpdateLabel(); } }
    private double _Value;

    public double MaxValue { get => _MaxValue; set { if (SetProperty(ref _MaxValue, value)) UpdateLabel(); } }
    private double _MaxValue;

    public string Format { get => _Format; set { if (SetProperty(ref _Format, value)) UpdateLabel(); } }
    private string _Format = "{0:n0}/{1:n0}";

    public DXLabelControl Label { get; }

    private float Fraction => MaxValue <= 0 ? 0F : (float)Math.Max(0, Math.Min(1, Value / MaxValue));

    public DXCroppedImageControl(DXControl parent, Orientation orientation = Orientation.Horizontal) : base(parent)
    {
        Orientation = orientation;
        Label = new DXLabelControl(this)
        {
            XPercent = 0.5F,
            XPivot = 0.5F,
            YPercent = 0.5F,
            YPivot = 0.5F,
            IsInteractable = false,
        };
        UpdateLabel();
    }

    private void UpdateLabel()
    {
        if (Label == null) return;
        Label.Text = string.Format(Format ?? string.Empty, Value, MaxValue, Fraction, MaxValue - Value);
    }

    public override void Draw()
    {
        var graphics = Manager?.Graphics;
        if (graphics == null || !TryGetImage(Index, out DXImage image) || !image.TryGetTexture(out DXTexture texture)) return;

        Rectangle source = Orientation == Orientation.Horizontal
            ? new Rectangle(0, 0, (int)(image.Width * Fraction), image.Height)
            : new Rectangle(0, image.Height - (int)(image.Height * Fraction), image.Width, (int)(image.Height * Fraction));
        if (source.Width <= 0 || source.Height <= 0) return;

        graphics.SetOpacity(Opacity);
        graphics.Sprite.Transform = Matrix.Scaling(DrawScale.Width, DrawScale.Height, 1F) * Matrix.Translation(DrawOffset.X + source.X * DrawScale.Width, DrawOffset.Y + source.Y * DrawScale.Height, 0);
        graphics.Sprite.Draw(texture, source, ForeColour);
        graphics.SetOpacity(1F);
    }
}
