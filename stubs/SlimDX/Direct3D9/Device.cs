// Stand-in for SlimDX.Direct3D9.Direct3D, PresentParameters and Device: a device that draws into a
// back buffer in memory and, on Present, paints it into its window with System.Drawing.
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace SlimDX.Direct3D9;

public class Direct3D : IDisposable
{
    public void Dispose() { }
}

public class PresentParameters
{
    public int BackBufferWidth { get; set; }
    public int BackBufferHeight { get; set; }
    public Format BackBufferFormat { get; set; }
    public bool Windowed { get; set; }
    public SwapEffect SwapEffect { get; set; }
    public PresentInterval PresentationInterval { get; set; }
    public IntPtr DeviceWindowHandle { get; set; }
}

public class Device : IDisposable
{
    private readonly IntPtr _windowHandle;
    private PixelBuffer _backBuffer;
    private readonly Dictionary<RenderState, int> _renderStates = new();
    private readonly Dictionary<(int, TextureStage), int> _stageStates = new();
    private readonly Stopwatch _sinceLastPresent = Stopwatch.StartNew();
    private bool _waitForVerticalBlank;

    internal PixelBuffer Target;

    private bool _disposed;

    /// <summary>
    /// adapter, deviceType and createFlags are ignored here and only the first PresentParameters is
    /// read; Direct3D acts on all of them.
    /// </summary>
    public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
    {
        _windowHandle = presentParameters[0].DeviceWindowHandle != IntPtr.Zero ? presentParameters[0].DeviceWindowHandle : controlHandle;
        Reset(presentParameters);
    }

    public Result Reset(params PresentParameters[] presentParameters)
    {
        PresentParameters parameters = presentParameters[0];
        _waitForVerticalBlank = parameters.PresentationInterval == PresentInterval.Default;
        Size size = parameters.BackBufferWidth > 0 && parameters.BackBufferHeight > 0
            ? new Size(parameters.BackBufferWidth, parameters.BackBufferHeight)
            : WindowSize();

        _backBuffer?.Free();
        _backBuffer = new PixelBuffer(size.Width, size.Height, Format.X8R8G8B8);
        Target = _backBuffer;
        _renderStates.Clear();
        _stageStates.Clear();
        return ResultCode.Success;
    }

    /// <summary>
    /// Both arguments are ignored, so the one back buffer comes back whatever swap chain or index
    /// is asked for.
    /// </summary>
    public Surface GetBackBuffer(int swapChain, int backBuffer) => new(_backBuffer);

    /// <summary>
    /// index is ignored, so any index replaces the single target; Direct3D 9 keeps a separate
    /// render target for each index.
    /// </summary>
    public Result SetRenderTarget(int index, Surface target)
    {
        Target = target.Buffer;
        return ResultCode.Success;
    }

    /// <summary>
    /// Only the Target flag does anything here: zdepth and stencil are ignored, as this stub has no
    /// depth or stencil buffer.
    /// </summary>
    public Result Clear(ClearFlags flags, int color, float zdepth, int stencil)
    {
        if ((flags & ClearFlags.Target) != 0) Target.Fill(color);
        return ResultCode.Success;
    }

    public Result Clear(ClearFlags flags, Color4 color, float zdepth, int stencil) => Clear(flags, color.ToArgb(), zdepth, stencil);

    public Result SetRenderState(RenderState state, int value)
    {
        _renderStates[state] = value;
        return ResultCode.Success;
    }

    public Result SetRenderState(RenderState state, bool value) => SetRenderState(state, value ? 1 : 0);

    public Result SetRenderState<T>(RenderState state, T value) where T : struct => SetRenderState(state, Convert.ToInt32(value));

    internal int GetRenderState(RenderState state, int defaultValue) => _renderStates.TryGetValue(state, out int value) ? value : defaultValue;

    public Result SetTextureStageState(int stage, TextureStage type, TextureOperation value)
    {
        _stageStates[(stage, type)] = (int)value;
        return ResultCode.Success;
    }

    public Result SetTextureStageState(int stage, TextureStage type, TextureArgument value)
    {
        _stageStates[(stage, type)] = (int)value;
        return ResultCode.Success;
    }

    internal int GetTextureStageState(int stage, TextureStage type, int defaultValue) => _stageStates.TryGetValue((stage, type), out int value) ? value : defaultValue;

    public Result BeginScene() => ResultCode.Success;

    public Result EndScene() => ResultCode.Success;

    /// <summary>
    /// Paints the back buffer into the window, stretched to its client area as Direct3D does; with
    /// PresentInterval.Default it first waits for the next 60 Hz refresh, as a vertical blank would.
    /// </summary>
    public Result Present()
    {
        if (_waitForVerticalBlank)
        {
            int wait = 16 - (int)_sinceLastPresent.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep(wait);
        }
        _sinceLastPresent.Restart();

        Control control = Control.FromHandle(_windowHandle);
        if (control == null || control.IsDisposed || !control.IsHandleCreated) return ResultCode.Success;

        using Bitmap image = new(_backBuffer.Width, _backBuffer.Height, _backBuffer.Pitch, PixelFormat.Format32bppArgb, _backBuffer.Pixels);
        using Graphics graphics = control.CreateGraphics();
        graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
        graphics.PixelOffsetMode = PixelOffsetMode.Half;
        Size client = control.ClientSize;
        if (client.Width == _backBuffer.Width && client.Height == _backBuffer.Height)
            graphics.DrawImageUnscaled(image, 0, 0);
        else
            graphics.DrawImage(image, new Rectangle(Point.Empty, client));
        return ResultCode.Success;
    }

    private Size WindowSize() => Control.FromHandle(_windowHandle)?.ClientSize ?? new Size(1024, 768);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _backBuffer?.Free();
    }
}
