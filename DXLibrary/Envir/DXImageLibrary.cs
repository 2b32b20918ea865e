using System.Drawing;
using System.IO;
using DXLibrary.UserModels;

namespace DXLibrary.Envir;

/// <summary>
/// The images of one .Dxl file. The layout: the signature "DXL1", an int count, then count int
/// file positions (0 where an index has no image); at each position four shorts (width, height,
/// offset X, offset Y) followed by width * height A8R8G8B8 pixels, rows from the top.
/// A library made from a null path has no images, so every draw from it is blank.
/// </summary>
public sealed class DXImageLibrary
{
    private readonly FileStream _stream;
    private readonly DXImage[] _images = [];

    internal DXManager Manager { get; }

    public DXImageLibrary(DXManager manager, string fileName)
    {
        Manager = manager;

        if (fileName == null) return;

        _stream = File.OpenRead(fileName);
        BinaryReader reader = new BinaryReader(_stream);

        reader.ReadBytes(DxlCompat.Signature.Length);
        int[] positions = new int[reader.ReadInt32()];
        for (int i = 0; i < positions.Length; i++)
            positions[i] = reader.ReadInt32();

        _images = new DXImage[positions.Length];
        for (int i = 0; i < positions.Length; i++)
        {
            if (positions[i] == 0) continue;

            _stream.Position = positions[i];
            _images[i] = new DXImage(this, new DxlImageInfo
            {
                Width = reader.ReadInt16(),
                Height = reader.ReadInt16(),
                OffsetX = reader.ReadInt16(),
                OffsetY = reader.ReadInt16(),
                DataPosition = positions[i] + 8,
            });
        }
    }

    public bool TryGetImage(int index, out DXImage image)
    {
        image = index >= 0 && index < _images.Length ? _images[index] : null;
        return image != null;
    }

    /// <summary>
    /// The image's rectangle, placed at its offset when <paramref name="useOffSet"/> is set;
    /// empty when the library or the index is missing.
    /// </summary>
    public static Rectangle GetArea(DXImageLibrary library, int index, bool useOffSet = false)
    {
        if (library == null || !library.TryGetImage(index, out DXImage image))
            return Rectangle.Empty;

        return useOffSet
            ? new Rectangle(image.OffsetX, image.OffsetY, image.Width, image.Height)
            : new Rectangle(0, 0, image.Width, image.Height);
    }

    /// <summary>
    /// Whether the image shows a pixel at (<paramref name="x"/>, <paramref name="y"/>), given with
    /// the image's offset (as <see cref="GetArea"/> with useOffSet places it), or within
    /// <paramref name="accuracy"/> pixels of it.
    /// </summary>
    public bool VisiblePixel(int index, int x, int y, int accuracy = 0)
    {
        return TryGetImage(index, out DXImage image) && image.VisiblePixel(x - image.OffsetX, y - image.OffsetY, accuracy);
    }

    internal byte[] ReadData(long position, int length)
    {
        lock (_stream)
        {
            _stream.Position = position;
            byte[] data = new byte[length];
            int read = 0;
            while (read < length)
            {
                int count = _stream.Read(data, read, length - read);
                if (count == 0) throw new EndOfStreamException();
                read += count;
            }
            return data;
        }
    }
}
