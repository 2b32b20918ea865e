// Stand-in for SlimDX.Direct3D9.Sprite: draws a texture, tinted by a colour, through Transform into the
// device's current render target, blending with the device's blend states (point sampling, drawn at once,
// so Flush has nothing left to do). Of the texture stages, only stage 0's alpha modulated by the
// texture factor is honoured.
using System.Drawing;

namespace SlimDX.Direct3D9;

public class Sprite : IDisposable
{
    private readonly Device _device;
    private int[] _savedStates;

    public Matrix Transform { get; set; } = Matrix.Identity;

    public Sprite(Device device) => _device = device;

    /// <summary>AlphaBlend switches on source-over blending until End, which puts the old states back.</summary>
    public Result Begin(SpriteFlags flags)
    {
        // Only these four render states are saved and restored, and no texture stage or sampler
        // state is set; the D3DX sprite, unless given flags against it, saves the device's whole
        // state at Begin and restores it at End.
        _savedStates =
        [
            _device.GetRenderState(RenderState.AlphaBlendEnable, 0),
            _device.GetRenderState(RenderState.SourceBlend, (int)Blend.One),
            _device.GetRenderState(RenderState.DestinationBlend, (int)Blend.Zero),
            _device.GetRenderState(RenderState.BlendOperation, (int)BlendOperation.Add),
        ];

        if ((flags & SpriteFlags.AlphaBlend) != 0)
        {
            _device.SetRenderState(RenderState.AlphaBlendEnable, true);
            _device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
            _device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
            _device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
        }
        return ResultCode.Success;
    }

    public Result End()
    {
        if (_savedStates == null) return ResultCode.Success;

        _device.SetRenderState(RenderState.AlphaBlendEnable, _savedStates[0]);
        _device.SetRenderState(RenderState.SourceBlend, _savedStates[1]);
        _device.SetRenderState(RenderState.DestinationBlend, _savedStates[2]);
        _device.SetRenderState(RenderState.BlendOperation, _savedStates[3]);
        _savedStates = null;
        return ResultCode.Success;
    }

    public Result Flush() => ResultCode.Success;

    public Result Draw(Texture texture, Color4 color) => Draw(texture, null, color);

    /// <summary>The quad covers sourceRectangle (the whole texture when null) from (0, 0), carried through Transform.</summary>
    public Result Draw(Texture texture, Rectangle? sourceRectangle, Color4 color)
    {
        if (texture == null || texture.Disposed) return ResultCode.Success;

        PixelBuffer source = texture.Buffer;
        Rectangle area = Rectangle.Intersect(sourceRectangle ?? new Rectangle(0, 0, source.Width, source.Height), new Rectangle(0, 0, source.Width, source.Height));
        if (area.Width <= 0 || area.Height <= 0) return ResultCode.Success;

        Blit(source, area, color.ToArgb());
        return ResultCode.Success;
    }

    private unsafe void Blit(PixelBuffer source, Rectangle area, int colour)
    {
        PixelBuffer target = _device.Target;
        if (target == null || target.Pixels == IntPtr.Zero || source.Pixels == IntPtr.Zero) return;

        Matrix m = Transform;
        float det = m.M11 * m.M22 - m.M21 * m.M12;
        if (Math.Abs(det) < 1E-6F) return;

        // Corners of the quad in target space give the pixels to visit.
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        for (int corner = 0; corner < 4; corner++)
        {
            float lx = (corner & 1) == 0 ? 0 : area.Width;
            float ly = (corner & 2) == 0 ? 0 : area.Height;
            float tx = lx * m.M11 + ly * m.M21 + m.M41;
            float ty = lx * m.M12 + ly * m.M22 + m.M42;
            minX = Math.Min(minX, tx); maxX = Math.Max(maxX, tx);
            minY = Math.Min(minY, ty); maxY = Math.Max(maxY, ty);
        }

        int x0 = Math.Max(0, (int)Math.Floor(minX)), x1 = Math.Min(target.Width, (int)Math.Ceiling(maxX));
        int y0 = Math.Max(0, (int)Math.Floor(minY)), y1 = Math.Min(target.Height, (int)Math.Ceiling(maxY));
        if (x0 >= x1 || y0 >= y1) return;

        bool blending = _device.GetRenderState(RenderState.AlphaBlendEnable, 0) != 0;
        Blend sourceBlend = (Blend)_device.GetRenderState(RenderState.SourceBlend, (int)Blend.One);
        Blend destinationBlend = (Blend)_device.GetRenderState(RenderState.DestinationBlend, (int)Blend.Zero);
        BlendOperation operation = (BlendOperation)_device.GetRenderState(RenderState.BlendOperation, (int)BlendOperation.Add);
        int blendFactor = _device.GetRenderState(RenderState.BlendFactor, -1);
        bool sourceOver = sourceBlend == Blend.SourceAlpha && destinationBlend == Blend.InverseSourceAlpha && operation == BlendOperation.Add;
        bool opaqueSource = source.Format == Format.X8R8G8B8;
        // A target without alpha (the back buffer) reads and keeps alpha as full.
        int targetAlpha = target.Format == Format.X8R8G8B8 ? unchecked((int)0xFF000000) : 0;

        // Stage 0 alpha = texel alpha * diffuse alpha, times the texture factor's alpha when it is the second argument.
        if (_device.GetTextureStageState(0, TextureStage.AlphaOperation, (int)TextureOperation.Modulate) == (int)TextureOperation.Modulate &&
            _device.GetTextureStageState(0, TextureStage.AlphaArg2, (int)TextureArgument.Diffuse) == (int)TextureArgument.TFactor)
        {
            int factorAlpha = (_device.GetRenderState(RenderState.TextureFactor, -1) >> 24) & 0xFF;
            colour = (colour & 0xFFFFFF) | (((((colour >> 24) & 0xFF) * factorAlpha + 127) / 255) << 24);
        }

        int ca = (colour >> 24) & 0xFF, cr = (colour >> 16) & 0xFF, cg = (colour >> 8) & 0xFF, cb = colour & 0xFF;
        bool white = colour == -1;

        // Inverse of the 2x2 part: target (x, y) back to quad-local (u, v).
        float dudx = m.M22 / det, dvdx = -m.M12 / det;
        float dudy = -m.M21 / det, dvdy = m.M11 / det;

        int* sourcePixels = (int*)source.Pixels;
        int* targetPixels = (int*)target.Pixels;

        for (int y = y0; y < y1; y++)
        {
            float rx = x0 + 0.5F - m.M41, ry = y + 0.5F - m.M42;
            float u = rx * dudx + ry * dudy;
            float v = rx * dvdx + ry * dvdy;
            int* row = targetPixels + y * target.Width;

            for (int x = x0; x < x1; x++, u += dudx, v += dvdx)
            {
                if (u < 0 || v < 0 || u >= area.Width || v >= area.Height) continue;

                int texel = sourcePixels[(area.Y + (int)v) * source.Width + area.X + (int)u];
                if (opaqueSource) texel |= unchecked((int)0xFF000000);
                if (!white) texel = Modulate(texel, ca, cr, cg, cb);

                if (!blending)
                {
                    row[x] = texel | targetAlpha;
                    continue;
                }

                if (sourceOver)
                {
                    int alpha = (texel >> 24) & 0xFF;
                    if (alpha == 0) continue;
                    if (alpha == 255)
                    {
                        row[x] = texel | targetAlpha;
                        continue;
                    }

                    row[x] = SourceOver(texel, row[x], alpha) | targetAlpha;
                    continue;
                }

                row[x] = BlendPixel(texel, row[x], sourceBlend, destinationBlend, operation, blendFactor) | targetAlpha;
            }
        }
    }

    private static int Modulate(int texel, int ca, int cr, int cg, int cb)
    {
        int a = (((texel >> 24) & 0xFF) * ca + 127) / 255;
        int r = (((texel >> 16) & 0xFF) * cr + 127) / 255;
        int g = (((texel >> 8) & 0xFF) * cg + 127) / 255;
        int b = ((texel & 0xFF) * cb + 127) / 255;
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>The usual state (SourceAlpha, InverseSourceAlpha, Add): source * a + destination * (1 - a).</summary>
    private static int SourceOver(int source, int destination, int alpha)
    {
        int inverse = 255 - alpha;
        int a = (alpha * alpha + ((destination >> 24) & 0xFF) * inverse + 127) / 255;
        int r = (((source >> 16) & 0xFF) * alpha + ((destination >> 16) & 0xFF) * inverse + 127) / 255;
        int g = (((source >> 8) & 0xFF) * alpha + ((destination >> 8) & 0xFF) * inverse + 127) / 255;
        int b = ((source & 0xFF) * alpha + (destination & 0xFF) * inverse + 127) / 255;
        return (a << 24) | (r << 16) | (g << 8) | b;
    }

    /// <summary>Direct3D's blend: operation(source * sourceFactor, destination * destinationFactor), per channel.</summary>
    private static int BlendPixel(int source, int destination, Blend sourceBlend, Blend destinationBlend, BlendOperation operation, int blendFactor)
    {
        int sa = (source >> 24) & 0xFF, da = (destination >> 24) & 0xFF;
        int result = 0;
        for (int shift = 24; shift >= 0; shift -= 8)
        {
            int s = (source >> shift) & 0xFF, d = (destination >> shift) & 0xFF, f = (blendFactor >> shift) & 0xFF;
            bool alpha = shift == 24;
            int value = operation switch
            {
                BlendOperation.Minimum => Math.Min(s, d),
                BlendOperation.Maximum => Math.Max(s, d),
                _ => Combine(operation,
                    s * Factor(sourceBlend, s, sa, d, da, f, alpha),
                    d * Factor(destinationBlend, s, sa, d, da, f, alpha)),
            };
            result |= (value < 0 ? 0 : value > 255 ? 255 : value) << shift;
        }
        return result;
    }

    private static int Combine(BlendOperation operation, int source, int destination) => operation switch
    {
        BlendOperation.Subtract => (source - destination + 127) / 255,
        BlendOperation.ReverseSubtract => (destination - source + 127) / 255,
        _ => (source + destination + 127) / 255,
    };

    private static int Factor(Blend blend, int s, int sa, int d, int da, int f, bool alpha) => blend switch
    {
        Blend.Zero => 0,
        Blend.One => 255,
        Blend.SourceColor => alpha ? sa : s,
        Blend.InverseSourceColor => 255 - (alpha ? sa : s),
        Blend.SourceAlpha => sa,
        Blend.InverseSourceAlpha => 255 - sa,
        Blend.DestinationAlpha => da,
        Blend.InverseDestinationAlpha => 255 - da,
        Blend.DestinationColor => alpha ? da : d,
        Blend.InverseDestinationColor => 255 - (alpha ? da : d),
        Blend.SourceAlphaSaturated => alpha ? 255 : Math.Min(sa, 255 - da),
        Blend.BlendFactor => f,
        Blend.InverseBlendFactor => 255 - f,
        _ => 255,
    };

    public void Dispose() { }
}
