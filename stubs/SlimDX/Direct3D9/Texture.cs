// Stand-in for SlimDX.Direct3D9.Texture: one level of pixels kept in memory. LockRectangle hands out
// a DataStream over them; a render-target texture is drawn into through its surface.
namespace SlimDX.Direct3D9;

public class Texture : IDisposable
{
    private readonly PixelBuffer _buffer;

    internal bool Disposed { get; private set; }

    public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
    {
        _buffer = new PixelBuffer(width, height, format);
    }

    public Surface GetSurfaceLevel(int level) => new(_buffer);

    public DataRectangle LockRectangle(int level, LockFlags flags)
        => new(_buffer.Pitch, new DataStream(_buffer.Pixels, (long)_buffer.Pitch * _buffer.Height));

    public void UnlockRectangle(int level) { }

    internal PixelBuffer Buffer => _buffer;

    public void Dispose()
    {
        if (Disposed) return;
        Disposed = true;
        _buffer.Free();
    }
}
