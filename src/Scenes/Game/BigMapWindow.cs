/*
 * Draws a large minimap for any map and keeps markers on it in sync with the game. When Map is
 * assigned, OnPropertyChanged resizes the window, looks up route data by file name, places dots
 * for objects and group and guild members, and rebuilds the NPC and exit markers. Marker positions
 * turn map tiles into image pixels by scaling with image size over map size, and the mouse
 * handlers reverse that scaling. A middle click sets the auto-move target, and for admins a right
 * click queues a teleport. Before child controls draw, the pending auto-move path is painted as
 * aqua dots.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using SlimDX;
using SlimDX.Direct3D9;
using Color = System.Drawing.Color;

namespace Game.Scenes.Game
{
    public class BigMapWindow: DXWindowControl
    {
        public GameScene Scene { get; }

        public DXImageControl MapImage { get; set; }

        /// <summary>
        /// Backing field for Map. It is written through SetProperty so that OnPropertyChanged can
        /// rebuild the window when the map changes.
        /// </summary>
        private MapInfo _map;
        public MapInfo Map
        {
            get => _map;
            set => SetProperty(ref _map, value);
        }

        /// <summary>
        /// Tile dimensions of the displayed map, plus closest-valid-point lookup. Null when the map
        /// has no entry in GEnvir.MapData, and every update method then returns early.
        /// </summary>
        public RouteMapData MapData;

        /// <summary>
        /// Each dictionary maps a tracked entity to its dot on MapImage. A dot is disposed whenever
        /// its key is removed, so an entry exists only while its dot is shown.
        /// </summary>
        public Dictionary<MapObject, DXControl> MapObjects = new Dictionary<MapObject, DXControl>();
        public Dictionary<GroupMember, DXControl> GroupObjects = new Dictionary<GroupMember, DXControl>();
        public Dictionary<UserGuildMember, DXControl> GuildObjects = new Dictionary<UserGuildMember, DXControl>();
        /// <summary>
        /// NPC and exit markers from the last UpdateMapData. They are disposed and cleared on every
        /// rebuild, so markers from an earlier map never pile up.
        /// </summary>
        public List<DXControl> MapMarkers = new List<DXControl>();

        public BigMapWindow(GameScene scene) : base(scene)
        {
            Scene = scene;
            Width = 600;
            Height = 500;
            // Clipping keeps dots and markers that fall outside the image from drawing past the
            // client area.
            ClientArea.ClipControls = true;
            Footer.IsVisible = false;
            IsVisible = false;

            MapImage = new DXImageControl(ClientArea)
            {
                WidthPercent = 1F,
                HeightPercent = 1F,
                Library = scene.Envir.GetLibrary(DXImageFile.MiniMaps)
            };
            MapImage.MouseMove += MapImage_MouseMove;
            MapImage.MouseClick += MapImage_MouseClick;
            MapImage.BeforeChildDraw += MapImage_BeforeChildDraw;
        }

        /// <summary>
        /// Recreates the static markers for the current map: one lime marker per NPC spawn and one
        /// icon per map exit. It needs both Map and MapData, because positions are scaled by tile
        /// size.
        /// </summary>
        private void UpdateMapData()
        {
            if (Map == null || MapData == null) return;

            foreach (DXControl control in MapMarkers)
                control.Dispose();
            MapMarkers.Clear();

            // Pixels per tile. For example, a 600-pixel-wide image over a 300-tile-wide map gives
            // 2, so tile X 50 lands at pixel 100.
            float scaleX = MapImage.Area.Width/MapData.Width;
            float scaleY = MapImage.Area.Height/MapData.Height;

            foreach (NPCInfo npcInfo in Scene.Envir.Context.GetItems<NPCInfo>())
            {
                foreach (NPCRespawnInfo spawn in npcInfo.Respawns)
                {
                    // Spawns on other maps and spawns outside the map's tile bounds get no marker.
                    if (spawn.Map != Map
                        || spawn.X < 0 || spawn.Y < 0
                        || spawn.X >= MapData.Width || spawn.Y >= MapData.Height)
                    {
                        continue;
                    }

                    string hint = Scene.Envir.Language.GetName(spawn);

                    // The NPC's own name is added as a second hint line only when it differs from
                    // the spawn's NPCName, compared case-insensitively.
                    if (string.Compare(spawn.NPCName, npcInfo.Description, System.StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        hint += "\n" + Scene.Envir.Language.GetName(npcInfo);
                    }

                    DXImageControl marker = new DXImageControl(MapImage)
                    {
                        X = (int)(scaleX * spawn.X),
                        Y = (int)(scaleY * spawn.Y),
                        XPivot = 0.5F,
                        YPivot = 0.5F,
                        Hint = hint,
                        Index = 290,
                        Width = 10,
                        Height = 10,
                        ForeColour = Color.Lime
                    };
                    MapMarkers.Add(marker);
                    // The handler captures this spawn. A right click from an admin teleports
                    // straight to the spawn tile with no validity snapping, and a middle click
                    // sends auto-move there.
                    marker.MouseClick += (_, e) =>
                    {
                        switch (e.Button)
                        {
                            case MouseButtons.Right:
                                if (Scene.Envir.IsAdmin)
                                {
                                    Scene.Envir.Enqueue(new Teleportation
                                    {
                                        Map = Map,
                                        Location = new Point(spawn.X, spawn.Y)
                                    });
                                }
                                break;
                            case MouseButtons.Middle:
                                Scene.AutoMove.UserTargetMapInfo = spawn.Map;
                                Scene.AutoMove.UserTargetLocation = new Point(spawn.X, spawn.Y);

                                // The explore target is copied from the user target, and any
                                // auto-town return location is cleared, so the new destination
                                // replaces earlier routing.
                                Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                                Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;

                                Scene.AutoTown.ClearReturnLocation();
                                break;
                        }
                    };
                }
            }

            foreach (MovementInfo movement in Scene.Envir.Context.GetItems<MovementInfo>())
            {
                // An exit is shown only if it leaves the displayed map and leads to a known map.
                if (movement.SourceArea == null || movement.SourceArea.Map != Map
                    || movement.DestinationArea?.Map == null)
                {
                    continue;
                }
                // A null centre means no marker can be placed, so the exit is skipped.
                Point? exitPoint = movement.SourceArea.GetCenter(MapData.Width, MapData.Height);

                if (!exitPoint.HasValue)
                {
                    continue;
                }

                DXImageControl marker = new DXImageControl(MapImage)
                {
                    X = (int)(scaleX * exitPoint.Value.X),
                    Y = (int)(scaleY * exitPoint.Value.Y),
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    Hint = Scene.Envir.Language.GetName(movement.DestinationArea.Map),
                };

                // Both stair icons use image 203 and differ only by tint. An icon value not listed
                // here leaves the marker's default Index.
                switch (movement.Icon)
                {
                    case MapIcon.Regular:
                        marker.Index = 200;
                        break;
                    case MapIcon.House:
                        marker.Index = 201;
                        break;
                    case MapIcon.Cave:
                        marker.Index = 202;
                        break;
                    case MapIcon.DownStairs:
                        marker.Index = 203;
                        marker.ForeColour = Color.IndianRed;
                        break;
                    case MapIcon.UpStairs:
                        marker.Index = 203;
                        marker.ForeColour = Color.DodgerBlue;
                        break;
                    case MapIcon.Dungeon:
                        marker.Index = 204;
                        break;
                }

                MapMarkers.Add(marker);

                marker.MouseClick += (_, e) =>
                {
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            // A left click moves the view to the destination map, but only if that
                            // map has a minimap image (MiniMap >= 0).
                            if (movement.DestinationArea.Map != null && movement.DestinationArea.Map.MiniMap >= 0)
                                Map = movement.DestinationArea.Map;
                            break;
                        case MouseButtons.Middle:
                            // Auto-move targets the first point of the destination area, so an
                            // area with no points is ignored.
                            if (movement.DestinationArea.Map != null
                                && movement.DestinationArea.Points is { Length: > 0 })
                            {
                                Scene.AutoMove.UserTargetMapInfo = movement.DestinationArea.Map;
                                Scene.AutoMove.UserTargetLocation = movement.DestinationArea.Points[0];

                                Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                                Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;

                                Scene.AutoTown.ClearReturnLocation();
                            }
                            break;
                        case MouseButtons.Right:
                            if (Scene.Envir.IsAdmin)
                            {
                                // Turns the click into a tile. For example, mouse X 250,
                                // DisplayArea.X 50, scale 1, image 400 wide and map 200 wide give
                                // 200 / 400 * 200 = 100.
                                int x = (int)((e.Location.X - MapImage.DisplayArea.X)/DisplayScale.Width/MapImage.Area.Width * MapData.Width);

                                int y = (int)((e.Location.Y - MapImage.DisplayArea.Y)/DisplayScale.Height/MapImage.Area.Height * MapData.Height);
                                // The computed tile may not be walkable, so the nearest valid
                                // point is used as the teleport target.
                                Point location = MapData.GetClosestValidPoint(x, y, true, Map);

                                Scene.Envir.Enqueue(new Teleportation
                                {
                                    Map = Map,
                                    Location = location
                                });
                            }
                            break;
                    }
                };
            }
        }

        public override void Show()
        {
            base.Show();

            // The view always reopens on the player's current map, which runs the Map rebuild in
            // OnPropertyChanged.
            Map = Scene.User.MapInfo;
        }

        /// <summary>
        /// Adds, moves or removes the dot for a map object. Objects that are dead or on another map
        /// lose their dot, and only players and monsters get one.
        /// </summary>
        public void ObjectUpdate(MapObject ob)
        {
            if (Map == null || MapData == null) return;

            if (Map != ob.MapInfo || ob.Dead)
            {
                ObjectRemove(ob);

                return;
            }

            if (ob is not PlayerObject && ob is not MonsterObject) return;

            float scaleX = MapImage.Area.Width/MapData.Width;
            float scaleY = MapImage.Area.Height/MapData.Height;

            Color border = Color.Empty;

            // A dot is created once per object and reused on later updates. Only the user's own
            // dot may be re-sorted.
            if (!MapObjects.TryGetValue(ob, out DXControl control))
                MapObjects[ob] = control = new DXControl(MapImage)
                {
                    Width = 5,
                    Height = 5,
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    CanSort = ob == Scene.User,
                };

            Color backColour;

            switch (ob)
            {
                case PlayerObject:
                    backColour = Color.White;

                    control.Width = 5;
                    control.Height = 5;

                    break;

                case MonsterObject monster:

                    backColour = Color.Red;

                    if (Scene.IsQuestTarget(monster))
                        backColour = Color.Orange;

                    // Bosses get a white border and a 7-pixel dot. Other monsters keep the size
                    // their dot was created with.
                    if (monster.MonsterInfo.IsBoss)
                    {
                        border = Color.White;

                        control.Width = 7;
                        control.Height = 7;
                    }

                    control.BorderColour = monster.MonsterInfo.IsBoss ? Color.White : Color.Empty;

                    // Guard and Mongolian AI types are always yellow, even over the orange
                    // quest-target colour set above.
                    switch (monster.MonsterInfo.AI)
                    {
                        case MonsterAIType.Guard:
                        case MonsterAIType.Mongolian:
                            backColour = Color.Yellow;
                            break;
                    }
                    break;
                default:
                    return;
            }

            control.X = (int)(scaleX * ob.Location.X);
            control.Y = (int)(scaleY * ob.Location.Y);
            control.BackColour = backColour;
            control.BorderColour = border;
            control.Hint = ob.Name;
            control.IsVisible = !ob.Dead;
            control.IsInteractable = ob != Scene.User;

            //Move to top of control order to show if Stacked on target
            if (ob == Scene.User)
            {
                MapImage.Children.Remove(control);
                MapImage.Children.Add(control);
            }
        }

        /// <summary>
        /// Group members are tracked apart from map objects so their positions still show. The user
        /// is skipped because the MapObject overload already draws them.
        /// </summary>
        public void ObjectUpdate(GroupMember ob)
        {
            if (Map == null || MapData == null || ob.Id == Scene.User.Id)
                return;

            // An Id of 0 or a different map removes the dot.
            if (Map != ob.MapInfo || ob.Id == 0)
            {
                ObjectRemove(ob);
                return;
            }

            float scaleX = MapImage.Area.Width/MapData.Width;
            float scaleY = MapImage.Area.Height/MapData.Height;

            if (!GroupObjects.TryGetValue(ob, out DXControl control))
                GroupObjects[ob] = control = new DXControl(MapImage)
                {
                    Width = 3,
                    Height = 3,
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    BackColour = Color.DodgerBlue,

                };

            control.X = (int)(scaleX * ob.Location.X);
            control.Y = (int)(scaleY * ob.Location.Y);
            control.Hint = ob.Name;
        }

        /// <summary>
        /// Guild members are matched to the user by name, not by Id. Offline members and members on
        /// another map lose their dot.
        /// </summary>
        public void ObjectUpdate(UserGuildMember ob)
        {
            if (Map == null || MapData == null || ob.Name == Scene.User.Name)
                return;

            if (!ob.IsOnline)
            {
                ObjectRemove(ob);

                return;
            }

            if (Map != ob.MapInfo)
            {
                ObjectRemove(ob);
                return;
            }

            float scaleX = MapImage.Area.Width/MapData.Width;
            float scaleY = MapImage.Area.Height/MapData.Height;

            if (!GuildObjects.TryGetValue(ob, out DXControl control))
                GuildObjects[ob] = control = new DXControl(MapImage)
                {
                    Width = 3,
                    Height = 3,
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    BackColour = Color.Lime,
                };

            control.X = (int)(scaleX * ob.Location.X);
            control.Y = (int)(scaleY * ob.Location.Y);
            control.Hint = ob.Name;
        }

        /// <summary>
        /// Removing an object with no dot does nothing, so this is safe to call more than once.
        /// </summary>
        public void ObjectRemove(MapObject ob)
        {
            if (!MapObjects.TryGetValue(ob, out DXControl control)) return;

            MapObjects.Remove(ob);
            control.Dispose();
        }

        public void ObjectRemove(GroupMember ob)
        {
            // Remove with an out value looks up and removes the entry in one call.
            if (!GroupObjects.Remove(ob, out DXControl control)) return;

            control.Dispose();
        }

        public void ObjectRemove(UserGuildMember ob)
        {
            if (!GuildObjects.Remove(ob, out DXControl control)) return;

            control.Dispose();
        }

        /// <summary>
        /// The hint is cleared first so no stale coordinates remain when there is no map data.
        /// Otherwise it shows the tile under the cursor, using the same scaling as the click
        /// handlers.
        /// </summary>
        private void MapImage_MouseMove(object sender, MouseEventArgs e)
        {
            MapImage.Hint = string.Empty;

            if (Map == null || MapData == null) return;

            int x = (int)((e.Location.X - MapImage.DisplayArea.X)/DisplayScale.Width/MapImage.Area.Width * MapData.Width);
            int y = (int)((e.Location.Y - MapImage.DisplayArea.Y)/DisplayScale.Height/MapImage.Area.Height * MapData.Height);

            MapImage.Hint = $"X: {x}, Y: {y}";
        }

        /// <summary>
        /// Clicks on empty map area. An admin right click teleports to the nearest valid tile, and
        /// a middle click sends auto-move to the nearest valid tile.
        /// </summary>
        private void MapImage_MouseClick(object sender, MouseEventArgs e)
        {
            if (Map == null || MapData == null) return;

            switch (e.Button)
            {
                case MouseButtons.Right:
                    if (Scene.Envir.IsAdmin)
                    {
                        int x = (int)((e.Location.X - MapImage.DisplayArea.X)/DisplayScale.Width/MapImage.Area.Width * MapData.Width);

                        int y = (int)((e.Location.Y - MapImage.DisplayArea.Y)/DisplayScale.Height/MapImage.Area.Height * MapData.Height);
                        Point location = MapData.GetClosestValidPoint(x, y, true, Map);

                        Scene.Envir.Enqueue(new Teleportation
                        {
                            Map = Map,
                            Location = location
                        });
                    }
                    break;
                case MouseButtons.Middle:
                {
                    int x = (int)((e.Location.X - MapImage.DisplayArea.X) / DisplayScale.Width / MapImage.Area.Width * MapData.Width);
                    int y = (int)((e.Location.Y - MapImage.DisplayArea.Y) / DisplayScale.Height / MapImage.Area.Height * MapData.Height);

                    Scene.AutoMove.UserTargetMapInfo = Map;
                    Scene.AutoMove.UserTargetLocation = MapData.GetClosestValidPoint(x, y, true, Map);
                    Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                    Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;
                    Scene.AutoTown.ClearReturnLocation();
                    break;
                }
            }
        }

        /// <summary>
        /// Skipped while a path is being calculated. The current-map path is included only when the
        /// viewed map is the player's map. Each future route leg adds its start path if it begins
        /// on this map and its end path if it ends here.
        /// </summary>
        private void MapImage_BeforeChildDraw(object sender, System.EventArgs e)
        {
            if (Map == null || MapData == null || Scene.AutoMove.CalculatingPath) return;

            var paths = new List<Point>();

            if (Map == Scene.User.MapInfo)
                paths.AddRange(Scene.AutoMove.Path);

            foreach (RouteFinderNode route in Scene.AutoMove.FuturePath)
            {
                if (route.Movement.SourceArea.Map == Map && route.Path != null)
                    paths.AddRange(route.Path);

                if (route.Movement.DestinationArea.Map == Map && route.EndPath != null)
                    paths.AddRange(route.EndPath);
            }

            if (paths.Count == 0)
                return;

            float width = MapImage.Area.Width / MapData.Width;
            float height = MapImage.Area.Height / MapData.Height;

            foreach (Point point in paths)
            {
                // Each path tile is a sprite scaled by 2 at the tile's pixel position, shifted up
                // and left by 1 so the dot sits centred on the tile.
                Manager.Graphics.Sprite.Transform = Matrix.Scaling(2F, 2F, 1F) * Matrix.Translation(ClientArea.X + MapImage.Area.X + point.X * width - 1, ClientArea.Y + MapImage.Area.Y + point.Y * height - 1, 1);

                Manager.Graphics.Sprite.Draw(Manager.Graphics.WhiteTexture, Color.Aqua);
            }
        }

        /// <summary>
        /// Only changes to Map trigger work here. A null map clears MapData and the image.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName is not "Map")
                return;
            
            if (Map == null)
            {
                MapData = null;
                MapImage.Index = -1;
                return;
            }

            MapImage.Index = Map.MiniMap;
            
            System.Drawing.Size size = DXLibrary.Envir.DXImageLibrary.GetArea(Scene.Envir.GetLibrary(DXImageFile.MiniMaps), MapImage.Index).Size;

            // The client area defaults to 824x568 and shrinks to the minimap's size, but never
            // below 250x200. For example, a 300x150 minimap gives 300x200.
            int width = 824;
            int height = 568;

            if (size.Width < width) width = System.Math.Max(250, size.Width);
            if (size.Height < height) height = System.Math.Max(200, size.Height);

            // With no minimap image (negative index), sizing, title, data and markers are all left
            // unchanged.
            if (MapImage.Index < 0) return;

            SetClientSize(width, height);

            Title.Text = Scene.Envir.Language.GetName(Map);

            // If the map's file name is not found, TryGetValue leaves MapData null, so the updates
            // below return early.
            GEnvir.MapData.TryGetValue(Map.FileName, out MapData);

            // Every known object, group member and guild member is pushed through ObjectUpdate, so
            // dots for the new map appear and dots from the old map are removed.
            foreach (MapObject ob in Scene.MapControl.Objects)
                ObjectUpdate(ob);

            foreach (GroupMember ob in Scene.GroupWindow.Members.Items)
                ObjectUpdate(ob);

            if (Scene.GuildWindow.Guild != null)
                foreach (UserGuildMember ob in Scene.GuildWindow.Guild.Members)
                    ObjectUpdate(ob);

            UpdateMapData();
        }
    }
}
