using DXLibrary.Helpers;
using DXLibrary.UserModels;
using SlimDX.Direct3D9;

namespace DXLibrary.Envir;

/// <summary>
/// One image of a library. Its pixels and texture are read on first use and released by the
/// manager once they have gone unused for the settings' MemoryCacheDuration.
/// </summary>
public sealed class DXImage : IDXObject
{
    private readonly DXImageLibrary _library;
    private readonly long _dataPosition;
    private byte[] _pixels;

    public short Width { get; }
    public short Height { get; }
    public short OffsetX { get; }
    public short OffsetY { get; }

    private DXTexture _texture;

    public bool TextureValid => _texture != null;
    public DateTime ExpireTime { get; private set; }

    internal DXImage(DXImageLibrary library, DxlImageInfo info)
    {
        _library = library;
        _dataPosition = info.DataPosition;
        Width = info.Width;
        Height = info.Height;
        OffsetX = info.OffsetX;
        OffsetY = info.OffsetY;
    }

    /// <summary>
    /// Gives the image's texture, creating it when needed; false for an image with no pixels.
    /// </summary>
    public bool TryGetTexture(out DXTexture texture)
    {
        texture = null;
        if (Width <= 0 || Height <= 0) return false;

        byte[] pixels = LoadPixels();

        if (_texture == null)
        {
            _texture = new DXTexture(_library.Manager.Graphics.Device, Width, Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
            DataRectangle rectangle = _texture.LockRectangle(0, LockFlags.Discard);
            TextureHelper.WritePixels(rectangle.Data, rectangle.Pitch, pixels, Width, Height);
            _texture.UnlockRectangle(0);
        }

        texture = _texture;
        return true;
    }

    /// <summary>
    /// True when a pixel with any opacity lies within <paramref name="accuracy"/> pixels of
    /// (<paramref name="x"/>, <paramref name="y"/>), given in image pixels.
    /// </summary>
    public bool VisiblePixel(int x, int y, int accuracy)
    {
        if (Width <= 0 || Height <= 0) return false;

        byte[] pixels = LoadPixels();

        for (int py = Math.Max(0, y - accuracy); py <= Math.Min(Height - 1, y + accuracy); py++)
            for (int px = Math.Max(0, x - accuracy); px <= Math.Min(Width - 1, x + accuracy); px++)
                if (pixels[(py * Width + px) * 4 + 3] > 0)
                    return true;

        return false;
    }

    private byte[] LoadPixels()
    {
        if (_pixels == null)
        {
            _pixels = _library.ReadData(_dataPosition, Width * Height * 4);
            _library.Manager.DXObjects.Add(this);
        }

        ExpireTime = _library.Manager.GameTime.Add(_library.Manager.Settings.MemoryCacheDuration);
        return _pixels;
    }

    public void Resource_Dispose()
    {
        _texture?.Dispose();
        _texture = null;
        _pixels = null;
        ExpireTime = DateTime.MinValue;

        _library.Manager.DXObjects.Remove(this);
    }
}
