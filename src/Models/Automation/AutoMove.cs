/*
 * Drives auto-walking each time Process runs: it picks one destination by priority, keeps a route
 * to it and issues at most one move action per call. Destinations come, in order, from AutoTown, a
 * user-chosen target, AutoAttack and, during auto play with no attack target, a return location,
 * the party leader or a random explore point. MoveToLocation calls VerifyPath, which trims the
 * route's front and calls FindPath when the map, target or route no longer fits; GetNextStep then
 * turns the front of Path into a direction and step count.
 */
using Game.Envir;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network;
using Shared.Network.Game;
using Shared.Network.Server;
using Game.Scenes;
using DXLibrary.Controls;
using Point = System.Drawing.Point;

namespace Game.Models.Automation;

public class AutoMove
{
    public GameScene Scene { get; }
    public UserObject User => Scene.User;
    public AutoAttack AutoAttack => Scene.AutoAttack;
    public AutoTown AutoTown => Scene.AutoTown;
    public Point UserLocation => User.Location;
    
    public MapInfo UserMapInfo => User.MapInfo;

    /// <summary>
    /// True once Path is known to lead toward the current target; MoveToLocation moves only while
    /// it is set.
    /// </summary>
    public bool PathValid { get; set; }
    /// <summary>
    /// Set while the background route search runs; VerifyPath and FindPath return early meanwhile.
    /// </summary>
    public bool CalculatingPath { get; set; }
    /// <summary>
    /// Set when the background search ends so the next Process repaints both map images.
    /// </summary>
    public bool NeedUpdate { get; set; }
    public bool HasLocation { get; set; }
    public Point TargetLocation { get; set; }
    public MapInfo TargetMapInfo { get; set; }
    public Point ExploreLocation { get; set; }
    public MapInfo ExploreMapInfo { get; set; }
    public MapInfo AutoHuntReturnMapInfo { get; set; }
    public Point PartyLocation { get; set; }
    public MapInfo PartyMapInfo { get; set; }
    public RouteMapData MapData => Scene.MapControl.MapData;
    public bool Enabled { get; set; } = true;
    public Point UserTargetLocation { get; set; }
    public MapInfo UserTargetMapInfo { get; set; }
    /// <summary>
    /// Target and map the current Path was computed for; VerifyPath searches again when they differ
    /// from TargetLocation and TargetMapInfo.
    /// </summary>
    public Point PathLocation { get; set; }
    /// <summary>
    /// Extra route data filled only by the background search and cleared together with Path.
    /// </summary>
    public List<RouteFinderNode> FuturePath { get; set; } = new();
    public LinkedList<Point> Path { get; set; } = new();
    public MapInfo PathMapInfo { get; set; }
    /// <summary>
    /// Map the user stood on when the path was computed; a change triggers a new search.
    /// </summary>
    public MapInfo CurrentMapInfo { get; set; }
    public bool PathIgnoreMonsters { get; set; }
    public DateTime AutoHuntReturnTime { get; set; }

    public AutoMove(GameScene scene)
    {
        Scene = scene;
    }

    public void Process()
    {
        if (!Enabled) return;

        if (NeedUpdate)
        {
            Scene.MiniMapWindow.MapImage.DirtyArea();
            Scene.BigMapWindow.MapImage.DirtyArea();
            NeedUpdate = false;
        }

        var locationSet = false;

        // Coming within 3 tiles of a user-chosen target on its map ends that target before
        // destinations are chosen.
        if (UserMapInfo == UserTargetMapInfo && UserLocation.InRange(UserTargetLocation, 3))
        {
            ClearUserTargetLocation();
        }
        
        // AutoTown outranks every other destination source.
        if (AutoTown.HasLocation)
        {
            SetLocation(AutoTown.TargetLocation, AutoTown.TargetMapInfo);
            locationSet = true;
        }

        if (!locationSet)
        {
            if (UserTargetLocation != Point.Empty && UserTargetMapInfo != null)
            {
                SetLocation(UserTargetLocation, UserTargetMapInfo);
                locationSet = true;
            }
        }

        if (!locationSet)
        {
            if (AutoAttack.HasLocation)
            {
                SetLocation(AutoAttack.TargetLocation, AutoAttack.TargetMapInfo);
                locationSet = true;
            }
        }

        if (!locationSet)
        {
            if (Scene.AutoPlay)
            {
                var aa = AutoAttack;
                if (aa != null && aa.Target == null)
                {
                    // The return location takes precedence unless AutoTown is in its town routine.
                    if (!AutoTown.DoingTown && AutoTown.ReturnMapInfo != null && AutoTown.ReturnLocation != Point.Empty)
                    {
                        SetLocation(AutoTown.ReturnLocation, AutoTown.ReturnMapInfo);
                        locationSet = true;
                    }
                    else
                    {
                        //Party Leader
                        var leader = Scene.GroupWindow.GetLeaderMember();
                        // Reset on each call, so the leader is followed only while the conditions
                        // below hold now.
                        PartyLocation = Point.Empty;
                        PartyMapInfo = null;
                        if (Scene.AutoSettingsWindow.FollowLeader && leader != null && leader.Id != User.Id && leader.MapInfo == UserMapInfo && leader.Id != 0)
                        {
                            // A leader on the same map within 4 tiles gives no party target; an
                            // explore point kept from earlier calls may then still be used below.
                            if (!UserLocation.InRange(leader.Location, 4))
                            {
                                PartyLocation = leader.Location;
                                PartyMapInfo = leader.MapInfo;
                            }
                        }
                        else
                        {
                            // An explore point within 3 tiles of the user on its map counts as
                            // reached and is replaced by a new one.
                            if ((UserMapInfo == ExploreMapInfo && UserLocation.InRange(ExploreLocation, 3)) || ExploreLocation == Point.Empty)
                            {
                                ExploreLocation = Point.Empty;
                            }

                            if (ExploreLocation.IsEmpty)
                            {
                                var data = GEnvir.MapData[ExploreMapInfo.FileName];
                                // Picks a random coordinate on the explore map and takes the
                                // closest valid point to it.
                                ExploreLocation = data.GetClosestValidPoint(Random.Shared.Next(data.Width), Random.Shared.Next(data.Height), false, ExploreMapInfo, 200);
                            }
                        }

                        if (PartyMapInfo != null && PartyLocation != Point.Empty)
                        {
                            SetLocation(PartyLocation, PartyMapInfo);
                            locationSet = true;
                        }

                        if (!locationSet)
                        {
                            if (ExploreLocation != Point.Empty)
                            {
                                SetLocation(ExploreLocation, ExploreMapInfo);
                                locationSet = true;
                            }
                        }
                    }
                }
            }
        }

        // With no destination chosen this call, an existing route and target are dropped.
        if (!locationSet)
        {
            if (HasLocation)
                ClearPathFinding();
        }

        // When the chosen destination is on the auto-hunt return map but the user is elsewhere, an
        // AutoHuntReturn request is queued instead of only walking, at most once every 5 seconds
        // and only while the user is alive and AutoTown neither needs nor is doing a town run.
        if (locationSet && Scene.AutoPlay && AutoHuntReturnMapInfo != null && TargetMapInfo == AutoHuntReturnMapInfo && UserMapInfo != AutoHuntReturnMapInfo && Scene.Envir.AllowAutoReturnTeleport)
        {
            if (AutoTown is { NeedTown: false, DoingTown: false } && Scene.Manager.GameTime > AutoHuntReturnTime && !User.Dead)
            {
                AutoHuntReturnTime = Scene.Manager.GameTime + TimeSpan.FromSeconds(5);
                UserTargetLocation = Point.Empty;

                Scene.Envir.Enqueue(new AutoHuntReturn());
            }
        }

        MoveToLocation();
    }

    private void SetLocation(Point targetLocation, MapInfo targetMapInfo)
    {
        // Only records the target; VerifyPath decides later whether the route must be rebuilt.
        HasLocation = true;
        TargetLocation = targetLocation;
        TargetMapInfo = targetMapInfo;
    }

    /// <summary>
    /// Full reset of route and target, unlike VerifyPath's arrival branch, which keeps
    /// TargetLocation and TargetMapInfo.
    /// </summary>
    public void ClearPathFinding()
    {
        PathValid = false;
        Path.Clear();
        FuturePath.Clear();

        TargetLocation = Point.Empty;
        TargetMapInfo = null;
        CurrentMapInfo = null;
        HasLocation = false;

        PathLocation = Point.Empty;
        PathMapInfo = null;

        Scene.MiniMapWindow.MapImage.DirtyArea();
        Scene.BigMapWindow.MapImage.DirtyArea();
    }

    public void ClearUserTargetLocation()
    {
        UserTargetLocation = Point.Empty;
        UserTargetMapInfo = null;
    }
    
    private void MoveToLocation()
    {
        if (!HasLocation)
            return;
        
        // VerifyPath may start a new search; PathValid is then false and no move is made this
        // call.
        VerifyPath();

        if (PathValid && User.CanMove)
        {
            // Moves are issued only while the map control does not have focus, or during the town
            // routine.
            if (Scene.Manager.FocusControl != Scene.MapControl || AutoTown.DoingTown)
            {
                var (nextDirection, nextSteps) = GetNextStep();
                // Zero steps is GetNextStep's "no step" (its direction is then the default Up, a
                // real direction too): it drops the route so it is recalculated.
                if (nextSteps == 0)
                {
                    ClearPathFinding();
                    return;
                }

                User.AttemptAction(new ActionInformation
                {
                    Action = MirAction.Moving,
                    Direction = nextDirection,
                    Location = UserLocation.Move(nextDirection, nextSteps),
                    MapInfo = User.MapInfo,
                    Steps = nextSteps,
                });
            }
        }
    }

    /// <summary>
    /// Scans path nodes from the front while they stay in 2-tile range, skipping the user's own
    /// tile and blocked nodes. The last remaining node lying straight or diagonally from the user
    /// becomes the step target, and every node before it is removed. Example: user at (10,10),
    /// nodes (11,11) then (12,12) with (11,11) free: (12,12) wins, the direction is diagonal, and a
    /// user who can run gets 2 steps.
    /// </summary>
    public (MirDirection Direction, int Steps) GetNextStep()
    {
        var direction = MirDirection.Up;
        var steps = 0;
        
        if (Path.First == null)
            return (direction, steps);
        
        var node = Path.First;
        LinkedListNode<Point> bestNode = null;
        
        while (node != null && UserLocation.InRange(node.Value, 2))
        {
            if (UserLocation == node.Value)
            {
                node = node.Next;
                continue;
            }

            var dx = Math.Abs(UserLocation.X - node.Value.X);
            var dy = Math.Abs(UserLocation.Y - node.Value.Y);

            if (dx == 2 || dy == 2)
            {
                // For a node two tiles away, the tile in between decides whether it can be reached
                // in one move.
                var mid = UserLocation.Move(Functions.ApproximateDirectionFromPoint(UserLocation, node.Value), 1);
                if (IsWallOrBlocking(mid))
                {
                    node = node.Next;
                    continue;
                }
            }
            else if (Scene.MapControl.IsBlocking(node.Value))
            {
                node = node.Next;
                continue;
            }

            // Only straight or diagonal offsets work as a single move; an offset such as (2,1) is
            // passed over.
            if (dx == 0 || dx == dy || dy == 0)
                bestNode = node;

            node = node.Next;
        }

        if (bestNode == null) return (direction, steps);

        while (Path.First != bestNode)
        {
            Path.RemoveFirst();
        }

        direction = Functions.ApproximateDirectionFromPoint(UserLocation, bestNode.Value);
        // Walking gives 1 step; running uses the larger axis offset, which the scan keeps at 2 or
        // less.
        steps = !Scene.User.CanRun ? 1 : Math.Max(Math.Abs(UserLocation.X - bestNode.Value.X), Math.Abs(UserLocation.Y - bestNode.Value.Y));

        // Stops short of the first blocked tile on the way; a blocked first tile gives 0 steps.
        for (var i = 1; i <= steps; i++)
        {
            var point = UserLocation.Move(direction, i);
            if (Scene.MapControl.IsBlocking(point))
                return (direction, i - 1);
        }

        // While the route leads to a PvP target, the move is capped at 1 step.
        if (AutoAttack.PvPTarget() && AutoAttack.TargetLocation == TargetLocation && AutoAttack.TargetMapInfo == TargetMapInfo)
            steps = Math.Min(1, steps);
        
        return (direction, steps);
    }
    
    private void VerifyPath()
    {
        // On arrival only the route is cleared; HasLocation false stops MoveToLocation until
        // Process sets a target again.
        if (UserLocation == TargetLocation && UserMapInfo == TargetMapInfo)
        {
            HasLocation = false;

            PathValid = false;
            Path.Clear();
            FuturePath.Clear();
            return;
        }

        if (CalculatingPath)
            return;

        // A map change invalidates the whole route.
        if (CurrentMapInfo != UserMapInfo)
        {
            FindPath();
            return;
        }

        // Drops leading nodes that are out of 2-tile reach, already reached or blocked, using this
        // class's IsBlocking, which can also count movement areas.
        while (Path.First != null)
        {
            if (!UserLocation.InRange(Path.First.Value, 2) || UserLocation == Path.First.Value)
            {
                Path.RemoveFirst();
                continue;
            }

            var dx = Math.Abs(UserLocation.X - Path.First.Value.X);
            var dy = Math.Abs(UserLocation.Y - Path.First.Value.Y);

            if (dx == 2 || dy == 2)
            {
                var mid = UserLocation.Move(Functions.ApproximateDirectionFromPoint(UserLocation, Path.First.Value), 1);
                if (IsWallOrBlocking(mid))
                {
                    Path.RemoveFirst();
                    continue;
                }
            }
            else if (IsBlocking(Path.First.Value))
            {
                Path.RemoveFirst();
                continue;
            }
            
            break;
        }

        // An empty route, or one computed for a different target, triggers a new search.
        if (Path.First == null)
        {
            FindPath();
            return;
        }

        if (PathLocation != TargetLocation || PathMapInfo != TargetMapInfo)
        {
            FindPath();
            return;
        }

        PathValid = true;
    }

    private void FindPath()
    {
        if (CalculatingPath || TargetMapInfo == null) return;

        PathValid = false;
        Path.Clear();

        PathLocation = TargetLocation;
        PathMapInfo = TargetMapInfo;
        CurrentMapInfo = UserMapInfo;

        // Same-map targets within 10 tiles are solved inline by CalculatePath; if that fails, or
        // the target is farther or on another map, GetRoute runs on a background task.
        if (TargetMapInfo == UserMapInfo && UserLocation.InRange(TargetLocation, 10))
        {
            var (newPath, ignoreMonsters) = Scene.PathFinder.CalculatePath(UserLocation, TargetLocation, UserMapInfo, 10);
            if (newPath != null)
            {
                Path = newPath;
                PathIgnoreMonsters = ignoreMonsters;
                PathValid = true;
            }
        }

        if (PathValid)
            return;

        CalculatingPath = true;

        Task.Run(() =>
        {
            try
            {
                var result = Scene.PathFinder.GetRoute(UserLocation, TargetLocation, UserMapInfo, TargetMapInfo);
                
                // An unreachable target is cleared from whichever source supplied it, so the next
                // Process picks another destination; an attack target is ignored through
                // AutoAttack instead.
                if (result == null)
                {
                    //Target not accessible
                    if (AutoAttack.TargetLocation == TargetLocation && AutoAttack.TargetMapInfo == TargetMapInfo)
                        AutoAttack.IgnoreTarget(AutoAttack.Target);

                    if (ExploreLocation == TargetLocation && ExploreMapInfo == TargetMapInfo)
                        ExploreLocation = Point.Empty;

                    if (PartyLocation == TargetLocation && PartyMapInfo == TargetMapInfo)
                    {
                        PartyLocation = Point.Empty;
                        PartyMapInfo = null;
                    }

                    if (UserTargetLocation == TargetLocation && UserTargetMapInfo == TargetMapInfo)
                        ClearUserTargetLocation();

                    if (AutoTown.ReturnLocation == TargetLocation && AutoTown.ReturnMapInfo == TargetMapInfo)
                        AutoTown.ClearReturnLocation();
                }
                else
                {
                    FuturePath = result.Value.FuturePath;
                    Path = result.Value.Path;
                    PathIgnoreMonsters = result.Value.IgnoreMonsters;
                    PathValid = true;
                }
            }
            catch (Exception ex)
            {
                Scene.Envir.LogService.AddException(ex);
            }
            finally
            {
                // Runs after success, a null route and an exception alike, so CalculatingPath is
                // released in every case.
                CalculatingPath = false;
                NeedUpdate = true;
            }
        });
    }

    public virtual bool IsWallOrBlocking(Point mid)
    {
        // Walls is a flat row-major array: tile (x, y) sits at x + y * Width.
        if (MapData.Walls[mid.X + mid.Y * MapData.Width])
            return true;

        return IsBlocking(mid);
    }
    public virtual bool IsBlocking(Point p)
    {
        // A tile with no object list is free.
        if (Scene.MapControl.ObjectsRows[p.X, p.Y] == null) return false;

        if (Scene.MapControl.ObjectsRows[p.X, p.Y].Any(ob => ob.Blocking))
            return true;

        // Movement source areas count as blocking only when a return location or a user target is
        // set.
        if (Scene.AutoTown.ReturnLocation == Point.Empty && Scene.AutoMove.UserTargetLocation == Point.Empty)
            return false;
        
        if (HasMovement(UserMapInfo, p))
            return true;

        return false;
    }

    private bool HasMovement(MapInfo mapInfo, Point point)
    {
        // Checks every MovementInfo; a point inside any source area on the given map counts.
        foreach (var movement in Scene.Envir.Context.GetItems<MovementInfo>())
        {
            if (movement.SourceArea == null || movement.SourceArea.Map != mapInfo || movement.SourceArea.Points == null) continue;

            if (movement.SourceArea.Points.Contains(point))
                return true;
        }
        return false;
    }
}
