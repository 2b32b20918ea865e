/*
 * Finds walking routes for automated movement. CalculatePath runs an A*-style search over one
 * map's wall grid. GetRoute chains map-to-map movements from GEnvir.Routes and uses CalculatePath
 * for the walks at each end. PathFinderNode and RouteFinderNode hold the search state, and both
 * are turned back into ordered lists by following Parent links. RouteMapData wraps a map's size
 * and wall flags. It also supplies neighbour cells, searches outward in rings for open cells, and
 * looks up door cells.
 */
using System.Drawing;
using Game.Envir;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;

namespace Game.Models.Automation;

public class PathFinder
{
    public GEnvir Envir { get; }
    public PathFinder(GEnvir envir)
    {
        Envir = envir;
    }

    /// <summary>
    /// Runs up to two best-first searches from start to target, each ordered by F = G + H. The
    /// first search also avoids cells rejected by IsObjectBlocking. If it fails, a second search
    /// uses walls only, and a path from it is reported with WasPartPath true. Every step costs 1
    /// regardless of whether it moves one or two cells. Neighbours outside the square of the given
    /// size around the start are dropped.
    /// </summary>
    public (LinkedList<Point> path, bool WasPartPath) CalculatePath(Point startLocation, Point targetLocation, MapInfo map, int boundary)
    {
        // A map with no loaded route data gives no path.
        if (!GEnvir.MapData.TryGetValue(map.FileName, out var mapData))
            return (null, false);

        var queue = new PriorityQueue<PathFinderNode, int>();
        var grid = new bool[mapData.Width, mapData.Height];
        var nodeMap = new PathFinderNode[mapData.Width, mapData.Height];

        var startNode = new PathFinderNode(startLocation);
        var targetNode = new PathFinderNode(targetLocation);
        queue.Enqueue(startNode, startNode.F);
        nodeMap[startNode.Location.X, startNode.Location.Y] = startNode;

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();

            // Nodes compare by location, so reaching the target cell ends the search. The returned
            // list runs from the start cell to the target, including both.
            if (targetNode == current)
                return (GeneratePath(current), false); // Found a path!

            grid[current.Location.X, current.Location.Y] = true; // Mark as visited

            // Neighbours come from GetAdjacentCells, which already excludes walls and out-of-map
            // cells and can include two-cell moves when the target is far.
            foreach (var neighbour in mapData.GetAdjacentCells(current.Location, targetNode.Location))
            {
                if (grid[neighbour.X, neighbour.Y])
                    continue;

                //Boundary check
                if (!WithinBoundary(startLocation, neighbour, boundary)) continue;
                
                // The target cell itself skips the object checks, so a path can end on an occupied
                // cell.
                if (neighbour != targetLocation)
                {
                    if (IsObjectBlocking(mapData, neighbour))
                        continue;

                    // The cell halfway between current and neighbour is also checked, so two-cell
                    // moves cannot pass through an object. For (10,10) to (12,10) it is (11,10).
                    // For a one-cell move such as (10,10) to (11,10), it rounds down to the
                    // current cell (10,10).
                    Point blockPoint = new Point(Math.Abs(current.Location.X + neighbour.X)/2, Math.Abs(current.Location.Y + neighbour.Y)/2);

                    if (IsObjectBlocking(mapData, blockPoint))
                        continue;
                }

                int nextStepCost = current.G + 1;

                PathFinderNode neighborNode = nodeMap[neighbour.X, neighbour.Y];

                if (neighborNode == null)
                {
                    int dstX = Math.Abs(neighbour.X - targetLocation.X);
                    int dstY = Math.Abs(neighbour.Y - targetLocation.Y);

                    // Straight-line distance to the target, truncated to an int. For example, 3 by
                    // 4 cells away gives H = 5.
                    double h = Math.Sqrt(dstX * dstX + dstY * dstY); 

                    neighborNode = new PathFinderNode(neighbour) { G = nextStepCost, H = (int)h, Parent = current };
                    queue.Enqueue(neighborNode, neighborNode.F);
                    nodeMap[neighbour.X, neighbour.Y] = neighborNode;
                }
                else if (nextStepCost < neighborNode.G)
                {
                    // A cheaper route to an already queued cell updates its cost and parent; the
                    // entry stays in the queue at the priority it was added with.
                    neighborNode.G = nextStepCost;
                    neighborNode.Parent = current;
                } 
            }
        }

        // No path around objects, search again using walls only
        queue = new PriorityQueue<PathFinderNode, int>();
        // Fresh grids and nodes, so nothing from the first search carries into the second.
        grid = new bool[mapData.Width, mapData.Height];
        nodeMap = new PathFinderNode[mapData.Width, mapData.Height];

        startNode = new PathFinderNode(startLocation);
        targetNode = new PathFinderNode(targetLocation);
        queue.Enqueue(startNode, startNode.F);
        nodeMap[startNode.Location.X, startNode.Location.Y] = startNode;

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();

            if (targetNode == current)
                return (GeneratePath(current), true);

            grid[current.Location.X, current.Location.Y] = true; // Mark as visited

            foreach (var neighbour in mapData.GetAdjacentCells(current.Location, targetNode.Location))
            {
                if (grid[neighbour.X, neighbour.Y])
                    continue;

                if (mapData.Walls[neighbour.X + neighbour.Y * mapData.Width])
                    continue;

                //Boundary check
                if (!WithinBoundary(startLocation, neighbour, boundary)) continue;

                int nextStepCost = current.G + 1;

                PathFinderNode neighborNode = nodeMap[neighbour.X, neighbour.Y];

                if (neighborNode == null)
                {
                    int dstX = Math.Abs(neighbour.X - targetLocation.X);
                    int dstY = Math.Abs(neighbour.Y - targetLocation.Y);

                    // The second search estimates remaining distance as the smaller of the two
                    // axis distances, for example 2 for a cell 2 by 7 away.
                    neighborNode = new PathFinderNode(neighbour) { G = nextStepCost, H = Math.Min(dstX, dstY), Parent = current };
                    queue.Enqueue(neighborNode, neighborNode.F);
                    nodeMap[neighbour.X, neighbour.Y] = neighborNode;
                }
                else if (nextStepCost < neighborNode.G)
                {
                    neighborNode.G = nextStepCost;
                    neighborNode.Parent = current;
                }
            }
        }
        
        // Neither search reached the target within the boundary.
        return (null, false);
    }

    /// <summary>
    /// Walks Parent links back from the given node and prepends each location, so the list is in
    /// travel order. The Count includes the start cell, so it is one more than the number of steps.
    /// </summary>
    public LinkedList<Point> GeneratePath(PathFinderNode node)
    {
        var path = new LinkedList<Point>();

        for (var current = node; current != null; current = current.Parent)
            path.AddFirst(current.Location);

        return path;
    }

    /// <summary>
    /// Same walk for route nodes, giving the movement chain from the first map exit to the given
    /// node.
    /// </summary>
    public LinkedList<RouteFinderNode> GeneratePath(RouteFinderNode node)
    {
        var path = new LinkedList<RouteFinderNode>();

        for (var current = node; current != null; current = current.Parent)
            path.AddFirst(current);

        return path;
    }


    /// <summary>
    /// Square (Chebyshev) bound around the start: for a boundary of 5, both axis distances from the
    /// start must be at most 5.
    /// </summary>
    protected virtual bool WithinBoundary(Point startPoint, Point currentPoint, int boundary)
        => Math.Abs(startPoint.X - currentPoint.X) <= boundary && Math.Abs(startPoint.Y - currentPoint.Y) <= boundary;

    /// <summary>
    /// Base behaviour treats no cell as occupied, so both searches see the same walls unless a
    /// subclass overrides this.
    /// </summary>
    public virtual bool IsObjectBlocking(RouteMapData mapData, Point p) => false;

    /// <summary>
    /// A null map is treated as entirely wall. Walls is indexed row-major as x + y * Width.
    /// </summary>
    public bool IsWall(RouteMapData mapData, Point location)
    {
        if (mapData == null)
            return true;

        return mapData.Walls[location.X + location.Y * mapData.Width];
    }

    /// <summary>
    /// Returns null when either map is null or no route is found. On the same map, a direct path is
    /// tried first and returned with an empty node list. Otherwise a best-first search runs over
    /// movements from GEnvir.Routes, ordered by steps so far plus an estimate. The third tuple
    /// element carries CalculatePath's second-search flag in the same-map case and is false for
    /// cross-map routes.
    /// </summary>
    public (List<RouteFinderNode> FuturePath, LinkedList<Point> Path, bool IgnoreMonsters)? GetRoute(Point startLocation, Point endLocation, MapInfo startMap, MapInfo endMap)
    {
        (List<RouteFinderNode> nodes, LinkedList<Point> endPath, bool WasPartPath)? route = null;

        if (startMap == null || endMap == null)
            return route;

        int bestTotal = int.MaxValue;

        var queue = new PriorityQueue<RouteFinderNode, int>();
        var nodeMap = new Dictionary<MovementInfo, RouteFinderNode>();
        var used = new HashSet<MovementInfo>();

        // If the direct path fails, the method falls through and tries routes that leave and
        // re-enter the map.
        if (startMap == endMap)
        {
            var (path, wasPartPath) = CalculatePath(startLocation, endLocation, startMap, int.MaxValue);
            if (path != null)
            {
                route = (new List<RouteFinderNode>(), path, wasPartPath);
                bestTotal = path.Count;
                return route;
            }
        } 

        // Every movement whose source area is on the start map seeds the queue, with TotalSteps 0
        // and an estimate taken from the start location to the movement's first source point.
        foreach (var movements in GEnvir.Routes)
        {
            if (movements.Key.SourceArea?.Map != startMap) continue;

            var node = new RouteFinderNode(movements.Key)
            {
                MinimumSteps = Functions.Distance(startLocation, movements.Key.SourceArea.Points[0]) / 2
            };
            queue.Enqueue(node, node.TotalSteps + node.MinimumSteps);
            nodeMap.Add(node.Movement, node);
        }
        
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();

            // A node that already needs more steps than the best complete route cannot improve it,
            // so it is skipped.
            if (node.TotalSteps > bestTotal)
                continue;

            // A movement arriving on the end map completes a candidate. Its walks from the start
            // location and to the end location are filled in here, and search does not continue
            // beyond this node.
            if (node.Movement.DestinationArea.Map == endMap)
            {
                var resultPath = GeneratePath(node);
                
                // The two end walks are computed in parallel and both are awaited. The ??= keeps a
                // walk already stored on a node that is reached again.
                var task1 = Task.Run(() =>
                {
                    resultPath.First.Value.StartPath ??= CalculatePath(startLocation, resultPath.First.Value.Movement.SourceArea.Points[0], startMap, int.MaxValue).path;
                });

                var task2 = Task.Run(() =>
                {
                    resultPath.Last.Value.EndPath ??= CalculatePath(resultPath.Last.Value.Movement.DestinationArea.Points[0], endLocation, endMap, int.MaxValue).path;
                });
                
                Task.WaitAll(task1, task2);
                
                if (resultPath.First.Value.StartPath != null && resultPath.Last.Value.EndPath != null)
                {
                    // The cost counts cells walked on the start map, route steps between maps, and
                    // cells walked on the end map. A candidate missing either walk is not counted.
                    int total = resultPath.First.Value.StartPath.Count + resultPath.Last.Value.TotalSteps + resultPath.Last.Value.EndPath.Count;
                    if (total < bestTotal)
                    {
                        bestTotal = total;
                        // The returned node list keeps the end walk on its last node's EndPath,
                        // while the tuple's Path element is the start walk.
                        route = (resultPath.ToList(), resultPath.First.Value.StartPath, false);
                    }
                }
                continue;
            }

            // Marks the movement as expanded, so later routes that lead back to it are ignored.
            used.Add(node.Movement);
            
            if (!GEnvir.Routes.TryGetValue(node.Movement, out var paths)) continue;
            
            foreach (var path in paths)
            {
                if (used.Contains(path.End))
                    continue;

                // A movement seen for the first time gets a child node whose step count adds the
                // length of the linking route. The start estimate is inherited unchanged from its
                // parent.
                if (!nodeMap.TryGetValue(path.End, out var child))
                {
                    child = new RouteFinderNode(path.End)
                    {
                        TotalSteps = node.TotalSteps + path.Route.Count,
                        Parent = node,
                        Path = path.Route,
                        MinimumSteps = node.MinimumSteps,
                    };
                    
                    queue.Enqueue(child, child.TotalSteps + child.MinimumSteps);
                    nodeMap.Add(path.End, child);
                }
                else if (child.TotalSteps + child.MinimumSteps > node.TotalSteps + node.MinimumSteps + path.Route.Count)
                {
                    // A shorter way to an already queued movement replaces its steps, parent and
                    // route, but its queue priority is not changed.
                    child.TotalSteps = node.TotalSteps + path.Route.Count;
                    child.Parent = node;
                    child.Path = path.Route;
                    child.MinimumSteps = node.MinimumSteps;
                }
            }
        }

        return route;
    }
}

/// <summary>
/// Search node for CalculatePath: G is steps taken from the start, H is the estimate to the target,
/// and Parent links back toward the start.
/// </summary>
public class PathFinderNode
{
    public Point Location { get; }

    public int G { get; set; }

    public int H { get; set; }

    public int F
    {
        get { return G + H; }
    }

    public PathFinderNode Parent { get; set; }

    public PathFinderNode(Point location)
    {
        Location = location;
    }

    /// <summary>
    /// Equality, Equals and GetHashCode all use only Location, so two separate nodes for the same
    /// cell are equal.
    /// </summary>
    public static bool operator ==(PathFinderNode a, PathFinderNode b)
    {
        if (a is null) return b is null;
        if (b is null) return false;

        return a.Location == b.Location;
    }

    public static bool operator !=(PathFinderNode a, PathFinderNode b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is PathFinderNode node && Location == node.Location;
    }

    public override int GetHashCode()
    {
        // ReSharper disable once NonReadonlyMemberInGetHashCode
        return Location.GetHashCode();
    }
}

/// <summary>
/// Search node for GetRoute, one per movement. TotalSteps is the length of the routes between maps
/// so far, and Path is the route that led to this movement from its Parent.
/// </summary>
public class RouteFinderNode
{
    public MovementInfo Movement { get; }
    public Point Location { get; set; }

    public int TotalSteps { get; set; }
    public int MinimumSteps { get; set; }

    public RouteFinderNode Parent { get; set; }

    public LinkedList<Point> Path { get; set; }

    public LinkedList<Point> StartPath { get; set; }
    public LinkedList<Point> EndPath { get; set; }

    public RouteFinderNode(MovementInfo movement)
    {
        Movement = movement;
        // The node's location is the first point of the movement's source area, so the area must
        // be non-null and contain at least one point.
        Location = movement.SourceArea.Points[0];
    }
}

/// <summary>
/// Wall layout of one map. Walls holds Width * Height flags in row-major order, so on a 100-wide
/// map cell (3,2) is index 203.
/// </summary>
public class RouteMapData
{
    public GEnvir Envir { get; }

    public int Width { get; set; }
    public int Height { get; set; }
    public bool[] Walls { get; set; }

    public RouteMapData(GEnvir envir, MapFormat format)
    {
        Envir = envir;
        Width = format.Width;
        Height = format.Height;
        Walls = format.Walls;
    }

    /// <summary>
    /// Yields moves in each direction from Up through UpLeft. When the source is not within 15 of
    /// the destination, each direction also tries a second cell. A direction stops at the first
    /// wall or map edge, so a two-cell move never jumps over a wall.
    /// </summary>
    public IEnumerable<Point> GetAdjacentCells(Point source, Point destination)
    {
        int steps = 1;

        if (!source.InRange(destination, 15))
            steps = 2;

        for (var d = MirDirection.Up; d <= MirDirection.UpLeft; d++)
        {
            for (var i = 1; i <= steps; i++)
            {
                Point location = source.Move(d, i);

                if (location.X < 0 || location.X >= Width || location.Y < 0 || location.Y >= Height || Walls[location.X + location.Y * Width])
                    break;

                yield return location;
            }
        }
    }

    /// <summary>
    /// Searches squares of growing radius d around the start and returns the first open cell,
    /// skipping door cells unless allowDoor is set. Returns Point.Empty if nothing is found within
    /// the limit.
    /// </summary>
    public Point GetClosestValidPoint(int startX, int startY, bool allowDoor, MapInfo map, int limit = 100)
    {
        for (var d = 0; d <= limit; d++)
        {
            for (int y = startY - d; y <= startY + d; y++)
            {
                if (y < 0) continue;
                if (y >= Height) break;

                // Top and bottom rows of a square are walked cell by cell; middle rows jump by 2d,
                // so only the left and right edges are visited. For d = 2 on the start row, only
                // startX-2 and startX+2 are checked, and for d = 0 only the start cell.
                for (int x = startX - d; x <= startX + d; x += Math.Abs(y - startY) == d ? 1 : d * 2)
                {
                    if (x < 0) continue;
                    if (x >= Width) break;

                    if (Walls[x + y * Width])
                        continue;

                    if (!allowDoor && HasDoor(map, x, y))
                        continue;

                    return new Point(x, y);
                }
            }
        }

        return Point.Empty;
    }

    /// <summary>
    /// A cell counts as a door when it is one of the source points of a movement from this map that
    /// has a destination map, at least one source point and at least one destination point.
    /// </summary>
    public bool HasDoor(MapInfo map, int x, int y)
    {
        Point search = new Point(x, y);

        foreach (MovementInfo movement in Envir.Context.GetItems<MovementInfo>())
        {
            if (movement.SourceArea == null)
                continue;
            if (movement.DestinationArea?.Map == null)
                continue;
            if (movement.SourceArea.Map != map)
                continue;
            if (movement.SourceArea.Points == null || movement.SourceArea.Points.Length == 0)
                continue;
            if (movement.DestinationArea.Points == null || movement.DestinationArea.Points.Length == 0)
                continue;
            if (!movement.SourceArea.Points.Contains(search))
                continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Lazily yields every open cell in the same square-by-square order as GetClosestValidPoint,
    /// without the door check, so callers can go past the nearest cell.
    /// </summary>
    public IEnumerable<Point> GetNextClosestValidPoint(int startX, int startY, int limit = 100)
    {
        for (var d = 0; d <= limit; d++)
        {
            for (int y = startY - d; y <= startY + d; y++)
            {
                if (y < 0) continue;
                if (y >= Height) break;

                for (int x = startX - d; x <= startX + d; x += Math.Abs(y - startY) == d ? 1 : d * 2)
                {
                    if (x < 0) continue;
                    if (x >= Width) break;

                    if (Walls[x + y * Width])
                        continue;

                    yield return new Point(x, y);
                }
            }
        }
    }
}
