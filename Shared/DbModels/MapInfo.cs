using System.Drawing;
using Shared.Enums;

namespace Shared.DbModels;

public class MapInfo : DbObject
{
    public string FileName { get; set; }
    public string MapName { get; set; }
    public FightSetting Fight { get; set; }
    public int MiniMap { get; set; } = -1;
    public LightSetting Light { get; set; }

    public override string ToString() => MapName;
}

/// <summary>A set of cells on one map: where a movement starts or lands.</summary>
public class MapRegion : DbObject
{
    public MapInfo Map { get; set; }
    public Point[] Points { get; set; } = Array.Empty<Point>();

    /// <summary>
    /// The point nearest the middle of the region (the mean of its points), or null when the
    /// region is empty or that point lies outside a map of this size.
    /// </summary>
    public Point? GetCenter(int width, int height)
    {
        if (Points == null || Points.Length == 0) return null;

        Point center = new((int)Math.Round(Points.Average(x => x.X)), (int)Math.Round(Points.Average(x => x.Y)));

        if (center.X < 0 || center.Y < 0 || center.X >= width || center.Y >= height) return null;

        return center;
    }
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
    /// <summary>How far from X, Y the zone reaches.</summary>
    public int Size { get; set; }
}
