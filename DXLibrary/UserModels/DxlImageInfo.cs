namespace DXLibrary.UserModels;

/// <summary>
/// One entry of a .Dxl file: the image's size and draw offset, and where its pixels start.
/// </summary>
public sealed class DxlImageInfo
{
    public short Width { get; init; }
    public short Height { get; init; }
    public short OffsetX { get; init; }
    public short OffsetY { get; init; }

    /// <summary>
    /// File position of the Width * Height A8R8G8B8 pixels, rows from the top.
    /// </summary>
    public long DataPosition { get; init; }
}
