using System.Drawing;
using Shared.Enums;

namespace Shared.DbModels;

public class MapInfo : DbObject
{
    public string FileName { get; set; }
    public string Description { get; set; }
    public int MiniMap { get; set; } = -1;
    public LightSetting Light { get; set; }

    public override string ToString() => Description;
}

/// <summary>A set of cells on one map: where a movement starts or lands.</summary>
public class MapRegion : DbObject
{
    public MapInfo Map { get; set; }
    public Point[] Points { get; set; } = Array.Empty<Point>();
}

public class MovementInfo : DbObject
{
    public MapRegion SourceArea { get; set; }
    public MapRegion DestinationArea { get; set; }
    public MapIcon Icon { get; set; }
}

public class SafeZoneInfo : DbObject
{
    public MapInfo Map { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
}
