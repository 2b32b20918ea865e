using System.Drawing;
using DXLibrary.Envir;
using DXLibrary.Helpers;
using Shared.Enums;
using SlimDX;
using SlimDX.Direct3D9;

namespace DXLibrary.Systems.Graphics;

/// <summary>
/// The device that draws into the game window, its sprite and the drawing state the controls and
/// map objects switch: render target, opacity and additive blending.
/// </summary>
public sealed class DXGraphics : IDisposable
{
    private readonly DXManager _manager;
    private readonly Direct3D _direct3D = new Direct3D();

    public Device Device { get; }
    public Sprite Sprite { get; private set; }

    /// <summary>
    /// The back buffer; drawing goes here unless a control switched to its own surface.
    /// </summary>
    private Surface _mainSurface;
    public Surface CurrentSurface { get; private set; }

    /// <summary>
    /// One white pixel: scaled and tinted it fills a rectangle with a colour.
    /// </summary>
    public DXTexture WhiteTexture { get; private set; }

    private float _opacity = 1F;
    private bool _blending;
    private float _blendRate = 1F;

    public DXGraphics(DXManager manager)
    {
        _manager = manager;

        Device = new Device(_direct3D, 0, DeviceType.Hardware, manager.RenderControl.Handle, CreateFlags.HardwareVertexProcessing, CreateParameters());
        LoadResources();
    }

    private PresentParameters CreateParameters()
    {
        return new PresentParameters
        {
            Windowed = _manager.Settings.ScreenMode != ScreenMode.Fullscreen,
            BackBufferWidth = Math.Max(1, _manager.RenderControl.ClientSize.Width),
            BackBufferHeight = Math.Max(1, _manager.RenderControl.ClientSize.Height),
            BackBufferFormat = Format.X8R8G8B8,
            SwapEffect = SwapEffect.Discard,
            PresentationInterval = _manager.Settings.VSync ? PresentInterval.Default : PresentInterval.Immediate,
            DeviceWindowHandle = _manager.RenderControl.Handle,
        };
    }

    private void LoadResources()
    {
        Sprite = new Sprite(Device);

        _mainSurface = Device.GetBackBuffer(0, 0);
        CurrentSurface = _mainSurface;
        Device.SetRenderTarget(0, _mainSurface);

        WhiteTexture = new DXTexture(Device, 1, 1, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
        var rectangle = WhiteTexture.LockRectangle(0, LockFlags.Discard);
        TextureHelper.WritePixels(rectangle.Data, rectangle.Pitch, [255, 255, 255, 255], 1, 1);
        WhiteTexture.UnlockRectangle(0);

        _opacity = 1F;
        _blending = false;
        _blendRate = 1F;
        ApplyBlendState();
    }

    private void UnloadResources()
    {
        // Every tracked texture is released; each is created again the next time it is drawn.
        foreach (IDXObject ob in _manager.DXObjects.ToArray())
            ob.Resource_Dispose();

        Sprite?.Dispose();
        WhiteTexture?.Dispose();
        _mainSurface?.Dispose();
    }

    /// <summary>
    /// Gives the window the settings' screen mode and size, and brings the device back with them
    /// (and with VSync).
    /// </summary>
    public void ResetDevice()
    {
        _manager.ApplyWindowSettings();
        Reset();
    }

    /// <summary>
    /// Brings the device back with the window's current client size.
    /// </summary>
    internal void Reset()
    {
        UnloadResources();
        Device.Reset(CreateParameters());
        LoadResources();
    }

    /// <summary>
    /// Begins a frame's sprite batch on the back buffer with plain alpha blending.
    /// </summary>
    internal void BeginSprite()
    {
        SetSurface(_mainSurface);
        Sprite.Begin(SpriteFlags.AlphaBlend);

        _opacity = 1F;
        _blending = false;
        _blendRate = 1F;
        ApplyBlendState();
    }

    public void SetSurface(Surface surface)
    {
        if (CurrentSurface == surface) return;

        Sprite.Flush();
        CurrentSurface = surface;
        Device.SetRenderTarget(0, surface);
        // Blend states a control set on the device for its own surface (the map's light pass) end there.
        ApplyBlendState();
    }

    public void SetOpacity(float opacity = 1F)
    {
        if (_opacity == opacity) return;

        Sprite.Flush();
        _opacity = opacity;
        ApplyBlendState();
    }

    /// <summary>
    /// Switches additive blending on or off; <paramref name="rate"/> is how strongly the sprites
    /// drawn next add to what is beneath them.
    /// </summary>
    public void SetBlend(bool value, float rate = 1F)
    {
        if (_blending == value && _blendRate == rate) return;

        Sprite.Flush();
        _blending = value;
        _blendRate = rate;
        ApplyBlendState();
    }

    private void ApplyBlendState()
    {
        Device.SetRenderState(RenderState.AlphaBlendEnable, true);
        Device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);

        // Opacity scales each texel's alpha through the texture factor, so transparent pixels stay
        // transparent.
        Device.SetRenderState(RenderState.TextureFactor, new Color4(_opacity, 1F, 1F, 1F).ToArgb());
        Device.SetTextureStageState(0, TextureStage.AlphaOperation, TextureOperation.Modulate);
        Device.SetTextureStageState(0, TextureStage.AlphaArg1, TextureArgument.Texture);
        Device.SetTextureStageState(0, TextureStage.AlphaArg2, _opacity < 1F ? TextureArgument.TFactor : TextureArgument.Diffuse);

        if (_blending)
        {
            // Additive: the sprite adds its colour scaled by the rate; black adds nothing.
            Device.SetRenderState(RenderState.BlendFactor, new Color4(_blendRate, _blendRate, _blendRate, _blendRate).ToArgb());
            Device.SetRenderState(RenderState.SourceBlend, Blend.BlendFactor);
            Device.SetRenderState(RenderState.DestinationBlend, Blend.One);
        }
        else
        {
            Device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            Device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
        }
    }

    /// <summary>
    /// A copy of the last frame drawn to the back buffer.
    /// </summary>
    public Bitmap GetScreenShot()
    {
        SurfaceDescription description = _mainSurface.Description;

        SlimDX.DataRectangle rectangle = _mainSurface.LockRectangle(LockFlags.ReadOnly);
        Bitmap bitmap = TextureHelper.ToBitmap(rectangle.Data, rectangle.Pitch, description.Width, description.Height);
        _mainSurface.UnlockRectangle();

        return bitmap;
    }

    public void Dispose()
    {
        UnloadResources();
        Device.Dispose();
        _direct3D.Dispose();
    }
}
