using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DXLibrary.Envir;
using SlimDX;
using SlimDX.Direct3D9;

namespace DXLibrary.Controls;

/// <summary>
/// The base of every interface element. Area is relative to the parent: the parent's size times
/// XPercent/YPercent/WidthPercent/HeightPercent, plus X/Y/Width/Height, less XPivot/YPivot times
/// the final size. DisplayArea is the same rectangle in window pixels, through the parents' Scale.
/// </summary>
public class DXControl : INotifyPropertyChanged, IDXObject, IDisposable
{
    #region Tree

    public DXManager Manager
    {
        get => _Manager ?? Parent?.Manager;
        set => _Manager = value;
    }
    private DXManager _Manager;

    public DXControl Parent
    {
        get => _Parent;
        set
        {
            if (_Parent == value) return;

            InvalidateLayers();
            _Parent?.Children.Remove(this);
            _Parent = value;
            _Parent?.Children.Add(this);

            CalculateArea();
            OnPropertyChanged();

            // A key given before the control had a manager is looked up again through the new one.
            if (TranslationKey != null && _Manager == null) RegisterKey();
        }
    }
    private DXControl _Parent;

    public List<DXControl> Children { get; } = new();

    public DXControl()
    {
    }

    public DXControl(DXControl parent)
    {
        Parent = parent;
    }

    public DXControl(DXManager manager)
    {
        Manager = manager;
    }

    public bool IsParentOf(DXControl control)
    {
        for (DXControl c = control?.Parent; c != null; c = c.Parent)
            if (c == this) return true;
        return false;
    }

    /// <summary>Moves the control to the end of its parent's children, so it draws last and is hit first.</summary>
    public void BringToFront()
    {
        if (Parent == null || Parent.Children[Parent.Children.Count - 1] == this) return;

        Parent.Children.Remove(this);
        Parent.Children.Add(this);
        InvalidateLayers();
    }

    #endregion

    #region Layout

    public float X { get => _X; set => SetLayout(ref _X, value); }
    private float _X;
    public float Y { get => _Y; set => SetLayout(ref _Y, value); }
    private float _Y;

    /// <summary>Added to WidthPercent of the parent's width; a control with no percent is exactly this wide.</summary>
    public float Width
    {
        get => _Width;
        set { WidthSet = true; SetLayout(ref _Width, value); }
    }
    private float _Width;

    public float Height
    {
        get => _Height;
        set { HeightSet = true; SetLayout(ref _Height, value); }
    }
    private float _Height;

    /// <summary>False until Width is set from outside, so auto-sized controls (labels, images) keep fitting their content.</summary>
    protected bool WidthSet { get; set; }
    protected bool HeightSet { get; set; }

    public float XPercent { get => _XPercent; set => SetLayout(ref _XPercent, value); }
    private float _XPercent;
    public float YPercent { get => _YPercent; set => SetLayout(ref _YPercent, value); }
    private float _YPercent;
    public float XPivot { get => _XPivot; set => SetLayout(ref _XPivot, value); }
    private float _XPivot;
    public float YPivot { get => _YPivot; set => SetLayout(ref _YPivot, value); }
    private float _YPivot;
    public float WidthPercent { get => _WidthPercent; set => SetLayout(ref _WidthPercent, value); }
    private float _WidthPercent;
    public float HeightPercent { get => _HeightPercent; set => SetLayout(ref _HeightPercent, value); }
    private float _HeightPercent;

    public Point Location
    {
        get => new((int)X, (int)Y);
        set { X = value.X; Y = value.Y; }
    }

    public Size Size
    {
        get => new((int)Width, (int)Height);
        set { Width = value.Width; Height = value.Height; }
    }

    /// <summary>Scales this control and its children when drawn and hit-tested.</summary>
    public SizeF Scale { get => _Scale; set => SetProperty(ref _Scale, value); }
    private SizeF _Scale = new(1F, 1F);

    public SizeF DisplayScale
    {
        get
        {
            SizeF parent = Parent?.DisplayScale ?? new SizeF(1F, 1F);
            return new SizeF(parent.Width * Scale.Width, parent.Height * Scale.Height);
        }
    }

    public RectangleF Area { get; private set; }

    public RectangleF DisplayArea
    {
        get
        {
            if (Parent == null)
                return new RectangleF(Area.X, Area.Y, Area.Width * Scale.Width, Area.Height * Scale.Height);

            RectangleF parent = Parent.DisplayArea;
            SizeF parentScale = Parent.DisplayScale;
            SizeF scale = DisplayScale;
            return new RectangleF(parent.X + Area.X * parentScale.Width, parent.Y + Area.Y * parentScale.Height,
                Area.Width * scale.Width, Area.Height * scale.Height);
        }
    }

    private void SetLayout(ref float field, float value, [CallerMemberName] string propertyName = null)
    {
        OnLayoutAssigned(propertyName);
        if (field == value) return;
        field = value;
        CalculateArea();
        OnPropertyChanged(propertyName);
    }

    /// <summary>A layout value was assigned, changed or not.</summary>
    protected virtual void OnLayoutAssigned(string propertyName)
    {
    }

    /// <summary>Recomputes Area from the layout values and the parent's size, then re-lays the children if the size changed.</summary>
    protected virtual void CalculateArea()
    {
        SizeF parent = Parent?.Area.Size ?? SizeF.Empty;

        float width = Width + WidthPercent * parent.Width;
        float height = Height + HeightPercent * parent.Height;

        RectangleF area = new(X + XPercent * parent.Width - XPivot * width, Y + YPercent * parent.Height - YPivot * height, width, height);

        if (area == Area) return;

        bool resized = area.Size != Area.Size;
        Area = area;

        if (resized)
        {
            TextureValid = false;
            foreach (DXControl child in Children.ToArray())
                child.CalculateArea();
        }

        OnPropertyChanged(nameof(Area));
    }

    /// <summary>A size for a control that otherwise fits its content: content found later (text, an image) still resizes it.</summary>
    protected void SetDefaultSize(float width, float height)
    {
        bool widthSet = WidthSet, heightSet = HeightSet;
        Width = width;
        Height = height;
        WidthSet = widthSet;
        HeightSet = heightSet;
    }

    /// <summary>Fits the size around the children plus padding.</summary>
    public void AutoSetSize(int padding = 0)
    {
        SizeF size = ContentSize(padding);
        Size = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
    }

    public void AutoSetHeight(int padding = 0)
    {
        Height = (float)Math.Ceiling(ContentSize(padding).Height);
    }

    /// <summary>
    /// The size that holds every visible child with padding to spare: a child's place is worked
    /// out from its percent and pivot, so anchored and centred children count too. Children sized
    /// by percent follow this control and are left out.
    /// </summary>
    protected internal SizeF ContentSize(float padding)
    {
        float width = 0, height = 0;
        foreach (DXControl child in Children)
        {
            if (!child.IsVisible) continue;
            if (child.WidthPercent == 0) width = Math.Max(width, Needed(child.X, child.XPercent, child.XPivot, child.Area.Width, padding));
            if (child.HeightPercent == 0) height = Math.Max(height, Needed(child.Y, child.YPercent, child.YPivot, child.Area.Height, padding));
        }
        return new SizeF(width, height);
    }

    /// <summary>The parent length at which a child (offset, percent, pivot, length) ends padding short of the far edge and starts padding past the near one.</summary>
    private static float Needed(float offset, float percent, float pivot, float length, float padding)
    {
        float needed = 0;
        if (percent < 1) needed = (offset + (1 - pivot) * length + padding) / (1 - percent);
        if (percent > 0) needed = Math.Max(needed, (pivot * length - offset + padding) / percent);
        return needed;
    }

    /// <summary>The control's top left in the units of its topmost parent (the scene).</summary>
    public PointF LocationToScene()
    {
        DXControl root = this;
        while (root.Parent != null) root = root.Parent;

        RectangleF display = DisplayArea;
        SizeF scale = root.DisplayScale;
        return new PointF((display.X - root.Area.X) / scale.Width + root.Area.X, (display.Y - root.Area.Y) / scale.Height + root.Area.Y);
    }

    public virtual void Show()
    {
        IsVisible = true;
        BringToFront();
    }

    public virtual void Hide()
    {
        IsVisible = false;
    }

    public void Toggle()
    {
        if (IsVisible) Hide();
        else Show();
    }

    /// <summary>The window was resized: the scene fits itself to the new client size and every child is re-laid.</summary>
    public virtual void ResolutionChanged()
    {
        CalculateArea();
        foreach (DXControl child in Children.ToArray())
            child.ResolutionChanged();
    }

    #endregion

    #region State

    public bool IsVisible
    {
        get => _IsVisible;
        set
        {
            if (_IsVisible == value) return;
            _IsVisible = value;
            OnPropertyChanged();
            FinalChanged(nameof(FinalVisible), c => c.IsVisible);
        }
    }
    private bool _IsVisible = true;

    public bool IsEnabled
    {
        get => _IsEnabled;
        set
        {
            if (_IsEnabled == value) return;
            _IsEnabled = value;
            OnPropertyChanged();
            FinalChanged(nameof(FinalEnabled), c => c.IsEnabled);
        }
    }
    private bool _IsEnabled = true;

    /// <summary>Visible here and in every parent.</summary>
    public bool FinalVisible => IsVisible && (Parent?.FinalVisible ?? true);
    public bool FinalEnabled => IsEnabled && (Parent?.FinalEnabled ?? true);

    private void FinalChanged(string name, Func<DXControl, bool> own)
    {
        OnPropertyChanged(name);
        foreach (DXControl child in Children.ToArray())
            if (own(child))
                child.FinalChanged(name, own);
    }

    /// <summary>False: neither this control nor its children take the mouse.</summary>
    public bool IsInteractable { get; set; } = true;
    /// <summary>True: the mouse goes through this control to what is behind it, but its children still take it.</summary>
    public bool PassThrough { get; set; }
    /// <summary>Children are drawn and hit only inside this control's area.</summary>
    public bool ClipControls { get; set; }
    /// <summary>The mouse can drag this control around its parent.</summary>
    public bool CanMove { get; set; }
    /// <summary>A click on this control or inside it brings it to the front of its parent (windows do).</summary>
    public bool CanSort { get; set; }

    internal bool IsMoving { get; private set; }
    private Point _moveStart;

    public string Hint { get => _Hint; set => SetProperty(ref _Hint, value); }
    private string _Hint;

    public virtual string Text { get => _Text; set => SetProperty(ref _Text, value); }
    private string _Text;

    public Color BackColour { get => _BackColour; set => SetProperty(ref _BackColour, value); }
    private Color _BackColour = Color.Empty;
    public Color BorderColour { get => _BorderColour; set => SetProperty(ref _BorderColour, value); }
    private Color _BorderColour = Color.Empty;
    public Color ForeColour { get => _ForeColour; set => SetProperty(ref _ForeColour, value); }
    private Color _ForeColour = Color.White;
    public float Opacity { get => _Opacity; set => SetProperty(ref _Opacity, value); }
    private float _Opacity = 1F;

    #endregion

    #region Translation

    /// <summary>The text comes from the manager's GetText for this key, formatted with TranslationParameters.</summary>
    public Enum TranslationKey
    {
        get => _TranslationKey;
        set
        {
            string keyText = HasTranslationKey ? GetText(_TranslationKey, TranslationParameters) : null;
            _TranslationKey = value;
            if (keyText != null && !HasTranslationKey && Text == keyText) Text = string.Empty;
            RegisterKey();
        }
    }
    private Enum _TranslationKey;

    public object[] TranslationParameters
    {
        get => _TranslationParameters;
        set
        {
            _TranslationParameters = value;
            UpdateKeys();
        }
    }
    private object[] _TranslationParameters;

    /// <summary>A key of value 0 (LanguageKey.None) is no key: the text set by hand stays, the old key's text goes.</summary>
    protected bool HasTranslationKey => TranslationKey != null && Convert.ToInt64(TranslationKey) != 0;

    protected void RegisterKey()
    {
        if (Manager?.RegisterKey != null) Manager.RegisterKey(this);
        else UpdateKeys();
    }

    /// <summary>Applies the current language to the keyed texts.</summary>
    public virtual void UpdateKeys()
    {
        if (!HasTranslationKey) return;
        Text = GetText(TranslationKey, TranslationParameters);
    }

    protected string GetText(Enum key, object[] parameters = null)
    {
        string text = Manager?.GetText != null ? Manager.GetText(key) : key.ToString();
        if (parameters == null || parameters.Length == 0) return text;
        try
        {
            return string.Format(text, parameters);
        }
        catch (FormatException)
        {
            return text;
        }
    }

    #endregion

    #region Property change

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        switch (propertyName)
        {
            case nameof(Text):
            case nameof(ForeColour):
            case nameof(BackColour):
            case nameof(BorderColour):
                TextureValid = false;
                break;
        }
        InvalidateLayers();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    internal void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

    /// <summary>Raises the change of a property whose setter keeps the old value itself.</summary>
    protected void OnPropertyChanged(object oldValue, object newValue, [CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(propertyName);
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion

    #region Events

    public event MouseEventHandler MouseClick, MouseDoubleClick, MouseDown, MouseUp, MouseMove, MouseWheel;
    public event EventHandler<EventArgs> MouseEnter, MouseLeave, GotFocus, LostFocus;
    public event KeyPressEventHandler KeyPress;
    public event KeyEventHandler KeyDown, KeyUp;
    public event EventHandler<MouseDragEventArgs> OnDragging;
    public event EventHandler<EventArgs> BeforeChildDraw, AfterRender, OnDisposed;

    public virtual void OnMouseClick(MouseEventArgs e)
    {
        if (!FinalEnabled) return;
        MouseClick?.Invoke(this, e);
    }

    public virtual void OnMouseDoubleClick(MouseEventArgs e)
    {
        if (!FinalEnabled) return;
        MouseDoubleClick?.Invoke(this, e);
    }

    /// <summary>Raises MouseClick as a left click, as if the user had clicked.</summary>
    public void InvokeMouseClick()
    {
        OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
    }

    public virtual void OnMouseDown(MouseEventArgs e)
    {
        if (!FinalEnabled) return;

        if (CanSort) BringToFront();

        if (CanMove && e.Button == MouseButtons.Left)
        {
            IsMoving = true;
            _moveStart = e.Location;
        }

        MouseDown?.Invoke(this, e);
    }

    public virtual void OnMouseUp(MouseEventArgs e)
    {
        IsMoving = false;
        if (!FinalEnabled) return;
        MouseUp?.Invoke(this, e);
    }

    public virtual void OnMouseMove(MouseEventArgs e)
    {
        if (IsMoving)
        {
            SizeF scale = Parent?.DisplayScale ?? new SizeF(1F, 1F);
            float dx = (e.X - _moveStart.X) / scale.Width, dy = (e.Y - _moveStart.Y) / scale.Height;
            _moveStart = e.Location;
            if (dx != 0 || dy != 0)
            {
                X += dx;
                Y += dy;
                OnDragging?.Invoke(this, new MouseDragEventArgs(e, dx, dy));
            }
        }

        if (!FinalEnabled) return;
        MouseMove?.Invoke(this, e);
    }

    /// <summary>True when this control uses the wheel itself instead of passing it to its parents.</summary>
    public virtual bool HasMouseWheel() => MouseWheel != null;

    public virtual void OnMouseWheel(MouseEventArgs e)
    {
        if (!FinalEnabled) return;
        MouseWheel?.Invoke(this, e);
    }

    public virtual void OnMouseEnter()
    {
        MouseEnter?.Invoke(this, EventArgs.Empty);
    }

    public virtual void OnMouseLeave()
    {
        MouseLeave?.Invoke(this, EventArgs.Empty);
    }

    public virtual void OnFocus()
    {
        GotFocus?.Invoke(this, EventArgs.Empty);
    }

    public virtual void OnLostFocus()
    {
        IsMoving = false;
        LostFocus?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Keys go through the shown, enabled tree: first the children, topmost first, then this
    /// control's own event, until one handles them (a control that takes a key marks it Handled).
    /// </summary>
    public virtual void OnKeyPress(KeyPressEventArgs e)
    {
        if (!FinalEnabled) return;
        foreach (DXControl child in KeyChildren())
        {
            if (e.Handled) return;
            child.OnKeyPress(e);
        }
        if (!e.Handled) KeyPress?.Invoke(this, e);
    }

    public virtual void OnKeyDown(KeyEventArgs e)
    {
        if (!FinalEnabled) return;
        foreach (DXControl child in KeyChildren())
        {
            if (e.Handled) return;
            child.OnKeyDown(e);
        }
        if (!e.Handled) KeyDown?.Invoke(this, e);
    }

    public virtual void OnKeyUp(KeyEventArgs e)
    {
        if (!FinalEnabled) return;
        foreach (DXControl child in KeyChildren())
        {
            if (e.Handled) return;
            child.OnKeyUp(e);
        }
        if (!e.Handled) KeyUp?.Invoke(this, e);
    }

    /// <summary>The control the scene gave the current key first (the one the mouse is held on); it is not given it twice.</summary>
    internal static DXControl KeyGivenFirst;

    private IEnumerable<DXControl> KeyChildren()
    {
        DXControl[] children = Children.ToArray();
        for (int i = children.Length - 1; i >= 0; i--)
            if (children[i].IsVisible && children[i].IsEnabled && !children[i].IsDisposed && children[i] != KeyGivenFirst)
                yield return children[i];
    }

    /// <summary>The topmost visible, interactable control under the point (window pixels), or null.</summary>
    public virtual DXControl GetControl(Point location)
    {
        if (!IsVisible || !IsInteractable || IsDisposed) return null;

        bool inside = DisplayArea.Contains(location);
        if ((ClipControls || IsLayer) && !inside) return null;

        for (int i = Children.Count - 1; i >= 0; i--)
        {
            DXControl control = Children[i].GetControl(location);
            if (control != null) return control;
        }

        return !PassThrough && inside ? this : null;
    }

    #endregion

    #region Process

    public DateTime GameTime => Manager.GameTime;

    /// <summary>Runs on every Process of this control (timers, countdowns) until cleared.</summary>
    public Action ProcessAction { get; set; }

    /// <summary>Runs once per frame for this control and its children.</summary>
    public virtual void Process()
    {
        ProcessAction?.Invoke();
        if (IsDisposed) return;

        foreach (DXControl child in Children.ToArray())
            if (child.IsVisible && !child.IsDisposed)
                child.Process();
    }

    #endregion

    #region Drawing

    /// <summary>A layer draws its children into its own render-target texture, which is then drawn as one image.</summary>
    public bool IsLayer
    {
        get => _IsLayer;
        set
        {
            if (_IsLayer == value) return;
            _IsLayer = value;
            TextureValid = false;
            InvalidateLayers();
        }
    }
    private bool _IsLayer;

    protected DXTexture ControlTexture { get; set; }
    protected Surface ControlSurface { get; set; }
    public bool TextureValid { get; protected set; }
    public DateTime ExpireTime { get; protected set; }

    /// <summary>
    /// Where this control's top left falls in the surface currently drawn into: set while the tree
    /// is rendered; a control drawn on its own (Draw() called by its owner) is at its Location.
    /// </summary>
    public Point DrawOffset
    {
        get => _rendering ? _drawOffset : new Point((int)Math.Round(Area.X), (int)Math.Round(Area.Y));
        private set => _drawOffset = value;
    }
    private Point _drawOffset;

    /// <summary>Scale from this control's units to the surface currently drawn into.</summary>
    protected SizeF DrawScale
    {
        get => _rendering ? _drawScale : DisplayScale;
        private set => _drawScale = value;
    }
    private SizeF _drawScale = new(1F, 1F);
    private bool _rendering;

    /// <summary>The cached texture (a label's text, a layer's content) is made again before the next draw, and so are the layers it is drawn into.</summary>
    public void DirtyTexture()
    {
        TextureValid = false;
        InvalidateLayers();
    }

    /// <summary>Something drawn in this area changed: the layers it is drawn into draw their content again.</summary>
    public void DirtyArea()
    {
        if (IsLayer) TextureValid = false;
        InvalidateLayers();
    }

    /// <summary>
    /// A layer keeps its drawn content until something in it changes; every property change, a
    /// change of the hovered, focused or pressed control, and DirtyTexture/DirtyArea come here.
    /// </summary>
    internal void InvalidateLayers()
    {
        for (DXControl c = Parent; c != null; c = c.Parent)
            if (c.IsLayer) c.TextureValid = false;
    }

    /// <summary>Makes the control's texture. A layer gets a render target of its size; subclasses that draw their own pixels override this.</summary>
    protected virtual void CreateTexture()
    {
        if (!IsLayer || Manager?.Graphics == null) return;

        int width = Math.Max(1, (int)Math.Ceiling(Area.Width));
        int height = Math.Max(1, (int)Math.Ceiling(Area.Height));

        if (ControlTexture == null || ControlTexture.Width != width || ControlTexture.Height != height)
        {
            DisposeTexture();
            ControlTexture = new DXTexture(Manager.Graphics.Device, width, height, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
            ControlSurface = ControlTexture.GetSurfaceLevel(0);
            Resource_Created();
        }
        TextureValid = true;
    }

    /// <summary>Makes a texture of the given size and lets the draw action paint it with System.Drawing.</summary>
    protected void CreateBitmapTexture(int width, int height, Action<Graphics> draw)
    {
        if (Manager?.Graphics == null) return;

        width = Math.Max(1, width);
        height = Math.Max(1, height);

        if (ControlTexture == null || ControlTexture.Width != width || ControlTexture.Height != height)
        {
            DisposeTexture();
            ControlTexture = new DXTexture(Manager.Graphics.Device, width, height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            Resource_Created();
        }

        // Drawn on a bitmap of its own and copied in: libgdiplus does not draw through to memory it was handed.
        using Bitmap image = new(width, height, PixelFormat.Format32bppArgb);
        using (Graphics graphics = Graphics.FromImage(image))
        {
            graphics.Clear(Color.Transparent);
            draw(graphics);
        }

        BitmapData bits = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        var rect = ControlTexture.LockRectangle(0, LockFlags.Discard);
        byte[] row = new byte[width * 4];
        for (int y = 0; y < height; y++)
        {
            System.Runtime.InteropServices.Marshal.Copy(bits.Scan0 + y * bits.Stride, row, 0, row.Length);
            System.Runtime.InteropServices.Marshal.Copy(row, 0, rect.Data.DataPointer + y * rect.Pitch, row.Length);
        }
        ControlTexture.UnlockRectangle(0);
        rect.Data.Dispose();
        image.UnlockBits(bits);

        TextureValid = true;
    }

    protected void Resource_Created()
    {
        ExpireTime = DateTime.MaxValue;
        if (Manager?.DXObjects != null && !Manager.DXObjects.Contains(this))
            Manager.DXObjects.Add(this);
    }

    private void DisposeTexture()
    {
        ControlSurface?.Dispose();
        ControlTexture?.Dispose();
        ControlSurface = null;
        ControlTexture = null;
    }

    /// <summary>Releases the texture (device reset or expiry); the next draw makes it again.</summary>
    public virtual void Resource_Dispose()
    {
        DisposeTexture();
        TextureValid = false;
        Manager?.DXObjects?.Remove(this);
    }

    /// <summary>Draws this control and its children into the current surface.</summary>
    public void Render()
    {
        Render(Point.Empty, new SizeF(1F, 1F), null);
    }

    /// <summary>Draws into the surface whose top left is origin (window pixels); inside a ClipControls parent only what fits in clip is drawn.</summary>
    private void Render(Point origin, SizeF originScale, RectangleF? clip)
    {
        if (!IsVisible || IsDisposed || Area.Width <= 0 || Area.Height <= 0) return;

        _rendering = true;
        try
        {
            RenderTree(origin, originScale, clip);
        }
        finally
        {
            _rendering = false;
        }
    }

    private void RenderTree(Point origin, SizeF originScale, RectangleF? clip)
    {
        RectangleF display = DisplayArea;
        DrawOffset = new Point((int)Math.Round((display.X - origin.X) / originScale.Width), (int)Math.Round((display.Y - origin.Y) / originScale.Height));
        SizeF scale = DisplayScale;
        DrawScale = new SizeF(scale.Width / originScale.Width, scale.Height / originScale.Height);

        var graphics = Manager?.Graphics;

        if (IsLayer && graphics != null)
        {
            Point offset = DrawOffset;
            SizeF drawScale = DrawScale;

            // The content is drawn again only when something in the layer changed.
            if (!TextureValid || ControlSurface == null)
            {
                CreateTexture();
                if (ControlSurface == null) return;

                Surface old = graphics.CurrentSurface;
                graphics.SetSurface(ControlSurface);
                graphics.Device.Clear(ClearFlags.Target, Color.Empty, 0, 0);

                DrawOffset = Point.Empty;
                DrawScale = new SizeF(1F, 1F);
                Point layerOrigin = new((int)Math.Round(display.X), (int)Math.Round(display.Y));

                Draw();
                BeforeChildDraw?.Invoke(this, EventArgs.Empty);
                foreach (DXControl child in Children.ToArray())
                    child.Render(layerOrigin, scale, ClipControls ? display : null);
                AfterRender?.Invoke(this, EventArgs.Empty);
                DrawBorder();

                graphics.SetSurface(old);
            }

            DrawOffset = offset;
            DrawScale = drawScale;
            graphics.SetOpacity(Opacity);
            graphics.Sprite.Transform = Matrix.Scaling(DrawScale.Width, DrawScale.Height, 1F) * Matrix.Translation(DrawOffset.X, DrawOffset.Y, 0);
            graphics.Sprite.Draw(ControlTexture, Color.White);
            graphics.SetOpacity(1F);
            return;
        }

        bool inside = clip == null || RectangleF.Inflate(clip.Value, 0.5F, 0.5F).Contains(display);
        if (inside) Draw();
        BeforeChildDraw?.Invoke(this, EventArgs.Empty);

        RectangleF? childClip = clip;
        if (ClipControls) childClip = clip == null ? display : RectangleF.Intersect(clip.Value, display);
        foreach (DXControl child in Children.ToArray())
            child.Render(origin, originScale, childClip);

        AfterRender?.Invoke(this, EventArgs.Empty);
        if (inside) DrawBorder();
    }

    /// <summary>Draws the control itself (background and its own texture) at DrawOffset; children follow.</summary>
    public virtual void Draw()
    {
        if (BackColour.A > 0)
            FillRectangle(new RectangleF(0, 0, Area.Width, Area.Height), BackColour);

        if (IsLayer) return;

        if (!TextureValid) CreateTexture();
        DrawTexture();
    }

    /// <summary>Draws ControlTexture (made by CreateTexture) at the control's place.</summary>
    protected void DrawTexture()
    {
        if (ControlTexture == null || Manager?.Graphics == null) return;

        var graphics = Manager.Graphics;
        graphics.SetOpacity(Opacity);
        graphics.Sprite.Transform = Matrix.Scaling(DrawScale.Width, DrawScale.Height, 1F) * Matrix.Translation(DrawOffset.X, DrawOffset.Y, 0);
        graphics.Sprite.Draw(ControlTexture, Color.White);
        graphics.SetOpacity(1F);
    }

    /// <summary>Fills a rectangle given in this control's units with a colour.</summary>
    protected void FillRectangle(RectangleF rect, Color colour)
    {
        var graphics = Manager?.Graphics;
        if (graphics?.WhiteTexture == null) return;

        graphics.SetOpacity(Opacity);
        graphics.Sprite.Transform = Matrix.Scaling(rect.Width * DrawScale.Width, rect.Height * DrawScale.Height, 1F)
                                    * Matrix.Translation(DrawOffset.X + rect.X * DrawScale.Width, DrawOffset.Y + rect.Y * DrawScale.Height, 0);
        graphics.Sprite.Draw(graphics.WhiteTexture, colour);
        graphics.SetOpacity(1F);
    }

    protected virtual void DrawBorder()
    {
        if (BorderColour.A == 0) return;

        FillRectangle(new RectangleF(0, 0, Area.Width, 1), BorderColour);
        FillRectangle(new RectangleF(0, Area.Height - 1, Area.Width, 1), BorderColour);
        FillRectangle(new RectangleF(0, 0, 1, Area.Height), BorderColour);
        FillRectangle(new RectangleF(Area.Width - 1, 0, 1, Area.Height), BorderColour);
    }

    #endregion

    #region Copy

    /// <summary>Takes the layout and look of another control (not its parent, children or events).</summary>
    public virtual void CopyFrom(DXControl control)
    {
        _X = control.X;
        _Y = control.Y;
        _Width = control.Width;
        _Height = control.Height;
        WidthSet = control.WidthSet;
        HeightSet = control.HeightSet;
        _XPercent = control.XPercent;
        _YPercent = control.YPercent;
        _XPivot = control.XPivot;
        _YPivot = control.YPivot;
        _WidthPercent = control.WidthPercent;
        _HeightPercent = control.HeightPercent;
        _Scale = control.Scale;

        BackColour = control.BackColour;
        BorderColour = control.BorderColour;
        ForeColour = control.ForeColour;
        Opacity = control.Opacity;
        IsVisible = control.IsVisible;
        IsEnabled = control.IsEnabled;
        IsInteractable = control.IsInteractable;
        PassThrough = control.PassThrough;
        CanMove = control.CanMove;
        CanSort = control.CanSort;
        ClipControls = control.ClipControls;
        IsLayer = control.IsLayer;
        Hint = control.Hint;

        CalculateArea();
    }

    #endregion

    #region Disposable

    public bool IsDisposed { get; private set; }

    public void Dispose()
    {
        if (IsDisposed) return;
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;

        foreach (DXControl child in Children.ToArray())
            child.Dispose();

        DXManager manager = Manager;
        if (manager != null)
        {
            if (manager.MouseControl == this || IsParentOf(manager.MouseControl)) manager.MouseControl = null;
            if (manager.FocusControl == this || IsParentOf(manager.FocusControl)) manager.FocusControl = null;
            if (manager.ActiveTextBox == this || IsParentOf(manager.ActiveTextBox)) manager.ActiveTextBox = null;
        }

        Resource_Dispose();
        InvalidateLayers();
        _Parent?.Children.Remove(this);
        _Parent = null;
        IsDisposed = true;

        OnDisposed?.Invoke(this, EventArgs.Empty);
    }

    #endregion
}

/// <summary>How far a dragged control moved since the last mouse move.</summary>
public class MouseDragEventArgs : MouseEventArgs
{
    public float DeltaX { get; }
    public float DeltaY { get; }

    public MouseDragEventArgs(MouseEventArgs e, float deltaX, float deltaY) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
    {
        DeltaX = deltaX;
        DeltaY = deltaY;
    }
}
