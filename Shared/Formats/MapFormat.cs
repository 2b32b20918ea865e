namespace Shared.Formats;

/// <summary>
/// A map (.MMap): its size, which cells block movement, and the images drawn on each cell. The
/// file is "MMAP", the width and height as Int32, then for every cell, row by row: a wall byte
/// (1 blocks) and the cell's values in MapCell order (library indexes and image indexes as Int32,
/// animation frames and light as bytes), all little-endian.
/// </summary>
public class MapFormat
{
    private static readonly byte[] Magic = { (byte)'M', (byte)'M', (byte)'A', (byte)'P' };

    public int Width { get; }
    public int Height { get; }

    /// <summary>One flag per cell at x + y * Width; true blocks movement.</summary>
    public bool[] Walls { get; }

    private MapCell[] Cells;

    /// <summary>An open map of this size with no walls and no images.</summary>
    public MapFormat(int width, int height)
    {
        Width = width;
        Height = height;
        Walls = new bool[width * height];
        Cells = new MapCell[width * height];

        for (int i = 0; i < Cells.Length; i++)
            Cells[i] = new MapCell();
    }

    public MapFormat(string path) : this(File.ReadAllBytes(path))
    {
    }

    public MapFormat(byte[] data)
    {
        using BinaryReader reader = new(new MemoryStream(data));

        if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
            throw new InvalidDataException("Not a map file.");

        Width = reader.ReadInt32();
        Height = reader.ReadInt32();
        Walls = new bool[Width * Height];
        Cells = new MapCell[Width * Height];

        for (int i = 0; i < Cells.Length; i++)
        {
            Walls[i] = reader.ReadByte() != 0;
            Cells[i] = new MapCell
            {
                BackLibraryIndex = reader.ReadInt32(),
                BackIndex = reader.ReadInt32(),
                MiddleLibraryIndex = reader.ReadInt32(),
                MiddleIndex = reader.ReadInt32(),
                MiddleAnimationFrame = reader.ReadByte(),
                FrontLibraryIndex = reader.ReadInt32(),
                FrontIndex = reader.ReadInt32(),
                FrontAnimationFrame = reader.ReadByte(),
                Light = reader.ReadByte(),
            };
        }
    }

    /// <summary>The cell at x, y; null outside the map or once the map is closed.</summary>
    public MapCell GetCell(int x, int y)
    {
        if (Cells == null || x < 0 || y < 0 || x >= Width || y >= Height) return null;

        return Cells[x + y * Width];
    }

    /// <summary>Lets go of the cell images; the size and walls stay for route finding.</summary>
    public void Close()
    {
        Cells = null;
    }

    public void Save(string path)
    {
        using BinaryWriter writer = new(File.Create(path));

        writer.Write(Magic);
        writer.Write(Width);
        writer.Write(Height);

        for (int i = 0; i < Cells.Length; i++)
        {
            MapCell cell = Cells[i];

            writer.Write((byte)(Walls[i] ? 1 : 0));
            writer.Write(cell.BackLibraryIndex);
            writer.Write(cell.BackIndex);
            writer.Write(cell.MiddleLibraryIndex);
            writer.Write(cell.MiddleIndex);
            writer.Write(cell.MiddleAnimationFrame);
            writer.Write(cell.FrontLibraryIndex);
            writer.Write(cell.FrontIndex);
            writer.Write(cell.FrontAnimationFrame);
            writer.Write(cell.Light);
        }
    }
}

/// <summary>The images of one map cell. An index of -1 draws nothing on that layer.</summary>
public class MapCell
{
    public int BackLibraryIndex { get; set; }
    public int BackIndex { get; set; } = -1;
    public int MiddleLibraryIndex { get; set; }
    public int MiddleIndex { get; set; } = -1;
    public byte MiddleAnimationFrame { get; set; }
    public int FrontLibraryIndex { get; set; }
    public int FrontIndex { get; set; } = -1;
    public byte FrontAnimationFrame { get; set; }
    public byte Light { get; set; }
}
