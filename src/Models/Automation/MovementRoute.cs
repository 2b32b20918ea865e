/*
 * Holds a walking path between two movement links, computed once at construction from the first
 * destination point of Start to the first source point of End, on Start's destination map, with no
 * length limit.
 */
using System.Collections.Generic;
using System.Drawing;
using Shared;
using Shared.DbModels;
using Game.Envir;

namespace Game.Models.Automation;

public class MovementRoute
{
    public GEnvir Envir { get; }
    public MovementInfo Start { get; set; }
    public MovementInfo End { get; set; }

    public LinkedList<Point> Route { get; set; }

    public MovementRoute(GEnvir envir, MovementInfo start, MovementInfo end)
    {
        Envir = envir;

        Start = start;
        End = end;

        Route = envir.PathFinder.CalculatePath(Start.DestinationArea.Points[0], End.SourceArea.Points[0], start.DestinationArea.Map, int.MaxValue).Item1;
    }

}
