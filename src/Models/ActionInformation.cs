using Shared.DbModels;
using Shared.Enums;
using System.Drawing;

namespace Game.Models;

/// <summary>
/// One action of a map object: what it does, facing where, ending on which cell, and for attacks
/// and casts the skill used and what it is aimed at.
/// </summary>
public class ActionInformation
{
    public MirAction Action { get; set; }
    public MirDirection Direction { get; set; }
    /// <summary>The cell the object stands on when the action ends (a walk's destination).</summary>
    public Point Location { get; set; }
    public MapInfo MapInfo { get; set; }
    /// <summary>Cells covered by a move: one for a walk, two for a run.</summary>
    public int Steps { get; set; }
    public MagicType Magic { get; set; }
    /// <summary>For a dual-wield strike, which hand swings: false for the left.</summary>
    public bool Extra { get; set; }

    public List<MapObject> Targets { get; } = [];
    public List<Point> TargetLocations { get; } = [];
}
