/*
 * Wraps a Direct3D 9 texture so the width and height it was created with stay readable to the code
 * that fills or sizes it.
 */
using SlimDX.Direct3D9;

namespace DXLibrary.Envir;

/// <summary>
/// A texture that remembers its size.
/// </summary>
public class DXTexture : Texture
{
    public int Width { get; }
    public int Height { get; }

    public DXTexture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
        : base(device, width, height, levelCount, usage, format, pool)
    {
        Width = width;
        Height = height;
    }

    /// <summary>
    /// Hides the base lock and hands back the row pitch and pixel stream as the library's
    /// DataRectangle.
    /// </summary>
    public new DataRectangle LockRectangle(int level, LockFlags flags)
    {
        SlimDX.DataRectangle rectangle = base.LockRectangle(level, flags);
        return new DataRectangle(rectangle.Pitch, rectangle.Data);
    }
}
