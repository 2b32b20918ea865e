// Stand-in for SlimDX.Direct3D9.Surface: a block of 32-bit ARGB pixels (the byte order of
// System.Drawing's Format32bppArgb), shared by a texture and the surfaces taken from it.
using System.Runtime.InteropServices;

namespace SlimDX.Direct3D9;

public class Surface : IDisposable
{
    internal readonly PixelBuffer Buffer;

    internal Surface(PixelBuffer buffer) => Buffer = buffer;

    public SurfaceDescription Description => new(Buffer.Width, Buffer.Height);

    public DataRectangle LockRectangle(LockFlags flags)
        => new(Buffer.Pitch, new DataStream(Buffer.Pixels, (long)Buffer.Pitch * Buffer.Height));

    public void UnlockRectangle() { }

    /// <summary>Releases this reference; the pixels live while their texture does.</summary>
    public void Dispose() { }
}

public struct SurfaceDescription(int width, int height)
{
    public int Width { get; } = width;
    public int Height { get; } = height;
}

/// <summary>The pixels of a texture level or back buffer, in unmanaged memory so a Bitmap can wrap them.</summary>
internal sealed class PixelBuffer
{
    public readonly int Width, Height;
    public readonly Format Format;
    public IntPtr Pixels { get; private set; }

    public int Pitch => Width * 4;

    public PixelBuffer(int width, int height, Format format)
    {
        Width = Math.Max(1, width);
        Height = Math.Max(1, height);
        Format = format;
        int size = Pitch * Height;
        Pixels = Marshal.AllocHGlobal(size);
        Fill(0);
    }

    public void Free()
    {
        if (Pixels == IntPtr.Zero) return;
        Marshal.FreeHGlobal(Pixels);
        Pixels = IntPtr.Zero;
    }

    public unsafe void Fill(int argb)
    {
        if (Pixels == IntPtr.Zero) return;
        if (Format == Format.X8R8G8B8) argb |= unchecked((int)0xFF000000);
        int* p = (int*)Pixels, end = p + Width * Height;
        while (p < end) *p++ = argb;
    }
}
