using SlimDX;

namespace DXLibrary.Envir;

/// <summary>
/// A locked level of a <see cref="DXTexture"/>: the length of a row in bytes and a stream over the pixels.
/// </summary>
public sealed class DataRectangle
{
    public int Pitch { get; }
    public DataStream Data { get; }

    public DataRectangle(int pitch, DataStream data)
    {
        Pitch = pitch;
        Data = data;
    }
}
