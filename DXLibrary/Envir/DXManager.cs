using System.Drawing;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Scenes;
using DXLibrary.Systems.Graphics;
using Shared.Enums;
using SlimDX;
using SlimDX.Direct3D9;

namespace DXLibrary.Envir;

/// <summary>
/// Owns the game window and its device, runs the frame (time, scene, draw, present) and hands the
/// window's mouse and keyboard events to the current scene.
/// </summary>
public sealed class DXManager : IDisposable
{
    private readonly Action<DXManager> _updateTime;
    private readonly Action<string> _addLog;
    private readonly Action<Exception> _addException;
    private readonly FrameCounter _frames = new FrameCounter();
    private bool _mouseClipped;

    public IDXSettings Settings { get; }
    public Control RenderControl { get; }
    public DXGraphics Graphics { get; }

    public DateTime GameTime { get; set; }

    public DXSceneControl Scene
    {
        get;
        set
        {
            if (field == value) return;

            field = value;
            MouseControl = null;
            FocusControl = null;
            ActiveTextBox = null;
        }
    }

    public DXControl MouseControl { get; set; }
    public DXControl FocusControl { get; set; }
    public DXTextBoxControl ActiveTextBox { get; set; }

    /// <summary>
    /// The mouse position in the window's client area.
    /// </summary>
    public Point MouseLocation { get; private set; }

    public bool Shift { get; private set; }
    public bool Ctrl { get; private set; }
    public bool Alt { get; private set; }

    /// <summary>
    /// Textures and surfaces in use; each is released once its ExpireTime has passed.
    /// </summary>
    public List<IDXObject> DXObjects { get; } = new List<IDXObject>();

    public DXImageLibrary InterfaceLibrary { get; set; }
    public DXSound DefaultButtonSound { get; set; }

    /// <summary>
    /// Drawn above the scene while visible, showing the scene's UpdateDebugLabel text.
    /// </summary>
    public DXLabelControl DebugLabelControl { get; }

    public Action<DXImageControl, long> CreateItemLabel { get; set; }
    public Action<DXImageControl, int> CreateItemIconLabel { get; set; }
    public Func<Enum, string> GetEnumDescription { get; set; }
    public Func<Enum, string> GetText { get; set; }
    public Action<DXControl> RegisterKey { get; set; }
    public Action CaptureScreenShot { get; set; }

    public DXManager(IDXSettings settings, Action<DXManager> updateTime, Action<string> addLog, Action<Exception> addException)
    {
        Settings = settings;
        _updateTime = updateTime;
        _addLog = addLog;
        _addException = addException;

        TargetForm form = new TargetForm();
        RenderControl = form;
        ApplyWindowSettings();

        Graphics = new DXGraphics(this);

        form.MouseMove += (o, e) => Dispatch(() => { MouseLocation = e.Location; Scene?.HandleMouseMove(e); });
        form.MouseDown += (o, e) => Dispatch(() => { MouseLocation = e.Location; Scene?.HandleMouseDown(e); });
        form.MouseUp += (o, e) => Dispatch(() => { MouseLocation = e.Location; Scene?.HandleMouseUp(e); });
        form.MouseClick += (o, e) => Dispatch(() => Scene?.HandleMouseClick(e));
        form.MouseDoubleClick += (o, e) => Dispatch(() => Scene?.HandleMouseDoubleClick(e));
        form.MouseWheel += (o, e) => Dispatch(() => Scene?.HandleMouseWheel(e));
        form.KeyDown += (o, e) => Dispatch(() => { UpdateModifiers(e); Scene?.HandleKeyDown(e); });
        // Print Screen saves a screenshot; the key raises only KeyUp on Windows.
        form.KeyUp += (o, e) => Dispatch(() => { UpdateModifiers(e); if (e.KeyCode == Keys.PrintScreen) CaptureScreenShot?.Invoke(); Scene?.HandleKeyUp(e); });
        form.KeyPress += (o, e) => Dispatch(() => Scene?.HandleKeyPress(e));
        // Keys released while another window has focus never arrive, so the modifiers are dropped.
        form.Deactivate += (o, e) => Shift = Ctrl = Alt = false;
        form.ClientSizeChanged += (o, e) => ResolutionChanged();

        DebugLabelControl = new DXLabelControl
        {
            Manager = this,
            IsVisible = settings.ShowDebugLabel,
        };
    }

    /// <summary>
    /// A control that fails while handling input is logged, so the window's message loop carries on.
    /// </summary>
    private void Dispatch(Action handler)
    {
        try
        {
            handler();
        }
        catch (Exception ex)
        {
            _addException(ex);
        }
    }

    private void UpdateModifiers(KeyEventArgs e)
    {
        Shift = e.Shift;
        Ctrl = e.Control;
        Alt = e.Alt;
    }

    /// <summary>
    /// Gives the window the settings' screen mode and size.
    /// </summary>
    internal void ApplyWindowSettings()
    {
        Form form = (Form)RenderControl;

        form.WindowState = FormWindowState.Normal;

        if (Settings.ScreenMode == ScreenMode.Fullscreen)
        {
            form.FormBorderStyle = FormBorderStyle.None;
            form.ClientSize = new Size(Settings.ScreenWidth, Settings.ScreenHeight);
            form.WindowState = FormWindowState.Maximized;
            return;
        }

        form.FormBorderStyle = Settings.Resizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
        form.MaximizeBox = Settings.Resizable;
        form.ClientSize = new Size(Settings.ScreenWidth, Settings.ScreenHeight);
    }

    private void ResolutionChanged()
    {
        // A minimised window has no client area to draw into.
        if (Graphics == null || RenderControl.ClientSize.Width <= 0 || RenderControl.ClientSize.Height <= 0) return;

        Graphics.Reset();
        _addLog($"Device reset to {RenderControl.ClientSize.Width} x {RenderControl.ClientSize.Height}.");
        Scene?.ResolutionChanged();
    }

    /// <summary>
    /// One frame: updates the game time, releases expired textures, processes the scene and its
    /// controls, then draws the scene and presents it.
    /// </summary>
    public void Process()
    {
        _updateTime(this);

        foreach (IDXObject ob in DXObjects.ToArray())
            if (ob.ExpireTime < GameTime)
                ob.Resource_Dispose();

        // The cursor is held inside the window only while it is active, so it can still leave it
        // once the player switches away.
        bool clip = Settings.ClipMouse && Form.ActiveForm == RenderControl;
        if (clip || _mouseClipped)
            Cursor.Clip = clip ? RenderControl.RectangleToScreen(RenderControl.ClientRectangle) : Rectangle.Empty;
        _mouseClipped = clip;

        if (Scene == null) return;

        Scene.Process();

        if (DebugLabelControl.IsVisible)
            DebugLabelControl.Text = $"FPS: {_frames.FPS}\n{Scene.UpdateDebugLabel()}";

        Graphics.Device.Clear(ClearFlags.Target, Color.Black, 0, 0);
        Graphics.Device.BeginScene();
        Graphics.BeginSprite();
        try
        {
            Scene.Render();
            if (DebugLabelControl.IsVisible)
                DebugLabelControl.Render();
        }
        finally
        {
            // Ended even when a control fails to draw, so the next frame can begin again.
            Graphics.Sprite.End();
            Graphics.Device.EndScene();
        }

        Result result = Graphics.Device.Present();
        if (result.IsFailure)
        {
            // A lost device is brought back; the next frame draws again.
            _addLog($"Present failed ({result.Code:X}), the device is reset.");
            Graphics.Reset();
            return;
        }

        _frames.Tick(GameTime);
    }

    public void Dispose()
    {
        Scene?.Dispose();
        Scene = null;
        DebugLabelControl.Dispose();
        Graphics.Dispose();
        RenderControl.Dispose();
    }
}
