namespace DXLibrary.Envir;

/// <summary>
/// The margins of a nine-slice image: the corners keep their size, the edges and the middle stretch.
/// </summary>
public sealed class DXSlice
{
    public readonly int Left, Top, Right, Bottom;

    public DXSlice(int size) : this(size, size, size, size)
    {
    }

    public DXSlice(int left, int top, int right, int bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }
}
