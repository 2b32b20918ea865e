/*
 * Shows the current map's minimap in a fixed top-right window, with dots for players, monsters,
 * group members and guild members, markers for NPC spawns and map exits, and the auto-move route
 * drawn over it. Setting Map loads the map's cell grid, redraws the dots for the scene's known
 * objects and rebuilds the markers. Every overlay is a child of MapImage, so panning the image
 * carries them along. Positions are converted between map cells and image pixels by multiplying by
 * image size over grid size, and dividing for mouse input. Middle-click sets auto-move targets,
 * and right-click sends teleport requests for admins.
 */
using DXLibrary;
using DXLibrary.Controls;
using Game.Models;
using Game.Models.Automation;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network.Game;
using Shared.Network.Server;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using SlimDX;
using Matrix = SlimDX.Matrix;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Shared.Models;

namespace Game.Scenes.Game
{
    public class MiniMapWindow : DXWindowControl
    {
        public GameScene Scene { get; }

        public DXImageControl MapImage { get; set; }
        public DXLabelControl LocationLabel { get; set; }
        private MapInfo _Map;
        public MapInfo Map
        {
            get => _Map;
            set => SetProperty(ref _Map, value);
        }

        /// <summary>
        /// Grid dimensions for the current map, looked up by file name when Map changes. It stays
        /// null when no entry exists, and every method that needs scaling returns early in that
        /// case.
        /// </summary>
        public RouteMapData MapData;

        /// <summary>
        /// Each tracked object owns exactly one dot; the ObjectRemove overloads take the entry out
        /// and dispose the control together, so the dictionary and MapImage's children stay in
        /// step.
        /// </summary>
        public Dictionary<MapObject, DXControl> MapObjects = new Dictionary<MapObject, DXControl>();
        public Dictionary<GroupMember, DXControl> GroupObjects = new Dictionary<GroupMember, DXControl>();
        public Dictionary<UserGuildMember, DXControl> GuildObjects = new Dictionary<UserGuildMember, DXControl>();
        /// <summary>
        /// Rebuilt from scratch by UpdateMapData on each map change; old markers are disposed
        /// before new ones are made.
        /// </summary>
        public List<DXControl> MapMarkers = new List<DXControl>();

        /// <summary>
        /// Set only when a map without a minimap hides a window that was showing, so the next map
        /// with a minimap brings it back. A window that was already hidden is left hidden.
        /// </summary>
        public bool Hidden;

        public MiniMapWindow(GameScene scene) : base(scene)
        {
            Scene = scene;

            // Anchors the window's right edge to the right edge of its parent, with its top at the
            // top.
            XPercent = 1;
            XPivot = 1;
            YPercent = 0;
            YPivot = 0;

            Width = 200;
            Height = 200;

            CanMove = false;

            // The map image is usually larger than the window; clipping keeps the panned image and
            // its markers inside the client area.
            ClientArea.ClipControls = true;

            Footer.IsVisible = false;
            CloseButton.IsVisible = false;

            Border.Index = 3;
            BackColour = Color.FromArgb(175, Color.Black);

            // Centered by percent and pivot, so X and Y act as offsets from the centered position;
            // X = 0 means the image center lies on the client center.
            MapImage = new DXImageControl(ClientArea)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                YPercent = 0.5F,
                YPivot = 0.5F,
                Library = scene.Envir.GetLibrary(DXImageFile.MiniMap),
            };

            LocationLabel = new DXLabelControl(ClientArea)
            {
                XPercent = 0.5F,
                XPivot = 0.5F,
                Y = -10,
                YPercent = 1F,
                YPivot = 0.5F,
                BackColour = Color.FromArgb(175, 0, 0, 0),
                BorderColour = Color.Black,
                IsInteractable = false
            };


            MapImage.MouseMove += MapImage_MouseMove;
            MapImage.MouseClick += MapImage_MouseClick;
            MapImage.OnDragging += MapImage_Dragging;
            MapImage.BeforeChildDraw += MapImage_BeforeChildDraw;
        }
        #region Methods

        /// <summary>
        /// Keeps the image edges within a 5-pixel margin of the client area on each axis, or
        /// recenters it on an axis where it is smaller than the window. For a 200-wide client and
        /// 300-wide image, the right edge is pushed to at least 195 and the left edge pulled to at
        /// most 5. The left and top checks run last, so they win if both apply.
        /// </summary>
        private void ClampingMapPosition()
        {
            if (MapImage.Area.Width < ClientArea.Area.Width)
            {
                MapImage.X = 0;
            }
            else
            {
                if (MapImage.Area.Right < ClientArea.Area.Width - 5)
                    MapImage.X += (int)(ClientArea.Area.Width - 5 - MapImage.Area.Right);

                if (MapImage.Area.Left >= 5)
                    MapImage.X += (int)(5 - MapImage.Area.Left);
            }

            if (MapImage.Area.Height < ClientArea.Area.Height)
            {
                MapImage.Y = 0;
            }
            else
            {
                if (MapImage.Area.Bottom < ClientArea.Area.Height - 5)
                    MapImage.Y += (int)(ClientArea.Area.Height - 5 - MapImage.Area.Bottom);

                if (MapImage.Area.Top >= 5)
                    MapImage.Y += (int)(5 - MapImage.Area.Top);
            }
        }

        public void ReCenterMap()
        {
            // While the map image holds focus, such as after the user clicks or drags it, its
            // panned position is left as the user placed it.
            if (MapImage == Manager.FocusControl)
                return;

            if (Map == null || MapData == null)
                return;

            // Moves the user's pixel onto the client center. For a 400 px image of a 200-cell map
            // (scale 2) with the user at X 50, the user's pixel is 100, and X = -100 + 200 = 100
            // shifts the image so that pixel lands in the middle.
            MapImage.X = (int)(MapImage.Area.Width / MapData.Width * -Scene.User.Location.X + MapImage.Area.Width / 2F);
            MapImage.Y = (int)(MapImage.Area.Height / MapData.Height * -Scene.User.Location.Y + MapImage.Area.Height / 2F);

            ClampingMapPosition();
        }

        /// <summary>
        /// Creates a marker for each NPC spawn and each exit on the current map, positioned by
        /// cell-to-pixel scaling. Each marker gets its own click handler that captures the spawn or
        /// movement it shows.
        /// </summary>
        private void UpdateMapData()
        {
            if (Map == null || MapData == null)
                return;

            foreach (DXControl o in MapMarkers)
                o.Dispose();

            MapMarkers.Clear();

            // Pixels per map cell on each axis. Cell coordinates are multiplied by this to place
            // markers within the image.
            float scaleX = MapImage.Area.Width / MapData.Width;
            float scaleY = MapImage.Area.Height / MapData.Height;

            foreach (NPCInfo info in Scene.Envir.Context.GetItems<NPCInfo>())
            {
                foreach (NPCRespawnInfo spawn in info.Respawns)
                {
                    if (spawn.Map != Map)
                        continue;

                    // Spawns outside the grid would land off the image, so they are skipped.
                    if (spawn.X < 0 || spawn.X >= MapData.Width)
                        continue;

                    if (spawn.Y < 0 || spawn.Y >= MapData.Height)
                        continue;

                    string text = Scene.Envir.Language.GetName(spawn);

                    // When the spawn's NPC name differs from the NPC's description, ignoring case,
                    // both names are shown on two lines of the hint.
                    if (string.Compare(spawn.NPCName, info.Description, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        text = $"{text}\n{Scene.Envir.Language.GetName(info)}";
                    }

                    DXImageControl image = new DXImageControl(MapImage)
                    {
                        X = (int)(scaleX * spawn.X),
                        Y = (int)(scaleY * spawn.Y),
                        XPivot = 0.5F,
                        YPivot = 0.5F,
                        Hint = text,
                        Index = 290,
                        Width = 10,
                        Height = 10,
                        ForeColour = Color.Lime
                    };
                    MapMarkers.Add(image);
                    // Right-click requests a teleport for admins only; middle-click sends
                    // auto-move to the spawn cell.
                    image.MouseClick += (_, e) =>
                    {
                        switch (e.Button)
                        {
                            case MouseButtons.Right:
                                if (Scene.Envir.IsAdmin)
                                    Scene.Envir.Enqueue(new Teleportation { Map = Map, Location = new Point(spawn.X, spawn.Y) });
                                break;
                            case MouseButtons.Middle:
                                // The walk target and explore target are both set to the same map
                                // and cell, and any pending auto-town return is cleared so it does
                                // not override the new destination.
                                Scene.AutoMove.UserTargetMapInfo = spawn.Map;
                                Scene.AutoMove.UserTargetLocation = new Point(spawn.X, spawn.Y);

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
                if (movement.SourceArea == null)
                    continue;

                if (movement.SourceArea.Map != Map)
                    continue;

                if (movement.DestinationArea?.Map == null)
                    continue;

                // GetCenter can yield no point for the area within these bounds, and such exits
                // get no marker.
                Point? center = movement.SourceArea.GetCenter(MapData.Width, MapData.Height);

                if (!center.HasValue)
                    continue;

                DXImageControl image = new DXImageControl(MapImage)
                {
                    X = (int)(scaleX * center.Value.X),
                    Y = (int)(scaleY * center.Value.Y),
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    Hint = Scene.Envir.Language.GetName(movement.DestinationArea.Map)
                };

                // Picks the arrow or cave sprite by icon. Right and Left_Right share sprite 203
                // and differ only by tint; any other icon keeps the default index.
                switch (movement.Icon)
                {
                    case MapIcon.Down:
                        image.Index = 200;
                        break;
                    case MapIcon.Up:
                        image.Index = 201;
                        break;
                    case MapIcon.Left:
                        image.Index = 202;
                        break;
                    case MapIcon.Right:
                        image.Index = 203;
                        image.ForeColour = Color.IndianRed;
                        break;
                    case MapIcon.Left_Right:
                        image.Index = 203;
                        image.ForeColour = Color.DodgerBlue;
                        break;
                    case MapIcon.Cave:
                        image.Index = 204;
                        break;
                }

                MapMarkers.Add(image);
                image.MouseClick += (_, e) =>
                {
                    switch (e.Button)
                    {
                        case MouseButtons.Middle:
                            // Auto-move needs a concrete destination cell, so an exit whose
                            // destination area has no points ignores the click; the first point is
                            // used as the target.
                            if (movement.DestinationArea.Map != null && movement.DestinationArea.Points != null && movement.DestinationArea.Points.Length > 0)
                            {
                                Scene.AutoMove.UserTargetMapInfo = movement.DestinationArea.Map;
                                Scene.AutoMove.UserTargetLocation = movement.DestinationArea.Points[0];

                                Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                                Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;

                                Scene.AutoTown.ClearReturnLocation();
                            }
                            break;
                    }
                };
            }
        }

        /// <summary>
        /// Adds, moves or removes the dot for a scene object. Objects on another map or dead are
        /// removed, and only players and monsters are drawn. An existing dot is reused, so repeated
        /// calls just update its position and look.
        /// </summary>
        public void ObjectUpdate(MapObject ob)
        {
            if (Map == null || MapData == null)
                return;

            if (Map != ob.MapInfo || ob.Dead)
            {
                ObjectRemove(ob);
                return;
            }

            if (ob is not PlayerObject && ob is not MonsterObject)
                return;


            float scaleX = MapImage.Area.Width / MapData.Width;
            float scaleY = MapImage.Area.Height / MapData.Height;

            Color borderColour = Color.Empty;

            // Only the user's own dot may be re-sorted, which lets it be moved to the end of the
            // child list below.
            if (!MapObjects.TryGetValue(ob, out DXControl dot))
                MapObjects[ob] = dot = new DXControl(MapImage)
                {
                    Width = 3,
                    Height = 3,
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    CanSort = (ob == Scene.User),
                };


            Color dotColour;

            if (ob is PlayerObject)
            {
                dotColour = Color.White;
                dot.Width = 5;
                dot.Height = 5;
            }
            else
            {
                if (ob is not MonsterObject monsterOb)
                    return;

                dotColour = Color.Red;
                // Colour precedence for monsters: red by default, orange for a quest target, and
                // yellow for Guard or Mongolian AI, which overrides orange because it is applied
                // last.
                if (Scene.IsQuestTarget(monsterOb))
                    dotColour = Color.Orange;

                // Bosses get a white border and a 5×5 dot; a normal monster's border stays
                // Color.Empty.
                if (monsterOb.MonsterInfo.IsBoss)
                {
                    borderColour = Color.White;
                    dot.Width = 5;
                    dot.Height = 5;
                }

                switch (monsterOb.MonsterInfo.AI)
                {
                    case MonsterAIType.Guard:
                    case MonsterAIType.Mongolian:
                        dotColour = Color.Yellow;
                        break;
                }
            }

            dot.X = (int)(scaleX * ob.Location.X);
            dot.Y = (int)(scaleY * ob.Location.Y);
            dot.BackColour = dotColour;
            dot.BorderColour = borderColour;
            dot.Hint = ob.Name;
            dot.IsInteractable = (ob != Scene.User);

            // Removing and re-adding the user's dot moves it to the end of the children, so it
            // draws above every other dot.
            if (ob == Scene.User)
            {
                MapImage.Children.Remove(dot);
                MapImage.Children.Add(dot);
            }

            dot.IsVisible = !ob.Dead;
        }

        /// <summary>
        /// Group members get a fixed blue dot. The user is skipped by Id, since the user's own
        /// MapObject dot already covers them.
        /// </summary>
        public void ObjectUpdate(GroupMember ob)
        {
            if (Map == null || MapData == null || ob.Id == Scene.User.Id)
                return;

            // A member with Id 0 is treated as no longer present, and its dot is removed just like
            // a member on another map.
            if (Map != ob.MapInfo || ob.Id == 0)
            {
                ObjectRemove(ob);
                return;
            }

            float scaleX = MapImage.Area.Width / MapData.Width;
            float scaleY = MapImage.Area.Height / MapData.Height;

            if (!GroupObjects.TryGetValue(ob, out DXControl dot))
                GroupObjects[ob] = dot = new DXControl(MapImage)
                {
                    Width = 3,
                    Height = 3,
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    BackColour = Color.DodgerBlue
                };


            dot.X = (int)(scaleX * ob.Location.X);
            dot.Y = (int)(scaleY * ob.Location.Y);
            dot.Hint = ob.Name;
        }

        /// <summary>
        /// Guild members get a fixed lime dot. The user is skipped by matching name, and offline or
        /// off-map members lose their dot.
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

            float scaleX = MapImage.Area.Width / MapData.Width;
            float scaleY = MapImage.Area.Height / MapData.Height;

            if (!GuildObjects.TryGetValue(ob, out DXControl dot))
                GuildObjects[ob] = dot = new DXControl(MapImage)
                {
                    Width = 3,
                    Height = 3,
                    XPivot = 0.5F,
                    YPivot = 0.5F,
                    BackColour = Color.Lime
                };


            dot.X = (int)(scaleX * ob.Location.X);
            dot.Y = (int)(scaleY * ob.Location.Y);
            dot.Hint = ob.Name;
        }

        /// <summary>
        /// Removing an object that has no dot does nothing.
        /// </summary>
        public void ObjectRemove(MapObject ob)
        {
            if (MapObjects.Remove(ob, out DXControl control))
                control.Dispose();
        }

        public void ObjectRemove(GroupMember ob)
        {
            if (GroupObjects.Remove(ob, out DXControl control))
                control.Dispose();
        }

        public void ObjectRemove(UserGuildMember ob)
        {
            if (GuildObjects.Remove(ob, out DXControl control))
                control.Dispose();
        }

        #endregion

        #region Events
        /// <summary>
        /// Shows the map cell under the cursor as the image's hint. The hint is cleared first so no
        /// old coordinates remain when map data is missing.
        /// </summary>
        private void MapImage_MouseMove(object sender, MouseEventArgs e)
        {
            MapImage.Hint = string.Empty;

            if ((Map == null) || (MapData == null))
                return;

            // Screen offset into the image, divided by display scale, gives unscaled image pixels,
            // which convert to cells. With scale 1, a 400 px image of a 200-cell map, and the
            // cursor 150 px in, x = 150 / 400 × 200 = 75.
            int x = (int)((e.Location.X - MapImage.DisplayArea.X) / DisplayScale.Width / MapImage.Area.Width * MapData.Width);
            int y = (int)((e.Location.Y - MapImage.DisplayArea.Y) / DisplayScale.Height / MapImage.Area.Height * MapData.Height);

            MapImage.Hint = $"X: {x}, Y: {y}";
        }

        /// <summary>
        /// Drag deltas move the image directly, and clamping then pulls it back within the margins,
        /// so the map cannot be dragged out of view.
        /// </summary>
        private void MapImage_Dragging(object sender, MouseDragEventArgs e)
        {
            MapImage.X += e.DeltaX;
            MapImage.Y += e.DeltaY;
            ClampingMapPosition();
        }

        private void MapImage_MouseClick(object sender, MouseEventArgs e)
        {
            if ((Map == null) || (MapData == null))
                return;

            switch (e.Button)
            {
                case MouseButtons.Right:
                    if (Scene.Envir.IsAdmin)
                    {
                        int x = (int)((e.Location.X - MapImage.DisplayArea.X) / DisplayScale.Width / MapImage.Area.Width * MapData.Width);
                        int y = (int)((e.Location.Y - MapImage.DisplayArea.Y) / DisplayScale.Height / MapImage.Area.Height * MapData.Height);

                        // The clicked cell may be blocked, so the nearest valid cell from the map
                        // data is used as the teleport destination.
                        Point p = this.MapData.GetClosestValidPoint(x, y, true, Map, 100);
                        Scene.Envir.Enqueue(new Teleportation { Map = Map, Location = p });
                    }
                    break;
                case MouseButtons.Middle:
                    {
                        int x = (int)((e.Location.X - MapImage.DisplayArea.X) / DisplayScale.Width / MapImage.Area.Width * MapData.Width);
                        int y = (int)((e.Location.Y - MapImage.DisplayArea.Y) / DisplayScale.Height / MapImage.Area.Height * MapData.Height);

                        Scene.AutoMove.UserTargetMapInfo = Map;
                        Scene.AutoMove.UserTargetLocation = MapData.GetClosestValidPoint(x, y, true, Map, 100);

                        Scene.AutoMove.ExploreMapInfo = Scene.AutoMove.UserTargetMapInfo;
                        Scene.AutoMove.ExploreLocation = Scene.AutoMove.UserTargetLocation;

                        Scene.AutoTown.ClearReturnLocation();
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws the auto-move route as aqua squares, which runs before the image's children are
        /// drawn, so the dots and markers appear on top of the route.
        /// </summary>
        private void MapImage_BeforeChildDraw(object sender, EventArgs e)
        {
            if (Map == null || MapData == null)
                return;

            // The route lists may be replaced while a path is being computed, so nothing is drawn
            // until that finishes.
            if (Scene.AutoMove.CalculatingPath) return;

            List<Point> points = new List<Point>();

            // The current Path is in the user's map's cells, so it is shown only when the minimap
            // is showing that map.
            if (Map == Scene.User.MapInfo)
            {
                points.AddRange(Scene.AutoMove.Path);
            }

            // Future route legs are shown where they touch this map: a leg's Path when it starts
            // here, and its EndPath when its exit leads here.
            foreach (RouteFinderNode node in Scene.AutoMove.FuturePath)
            {
                if ((node.Movement.SourceArea.Map == Map) && (node.Path != null))
                {
                    points.AddRange(node.Path);
                }

                if ((node.Movement.DestinationArea.Map == Map) && (node.EndPath != null))
                {
                    points.AddRange(node.EndPath);
                }
            }

            if (points.Count == 0)
                return;

            float scaleX = MapImage.Area.Width / MapData.Width;
            float scaleY = MapImage.Area.Height / MapData.Height;
            foreach (Point point in points)
            {
                // Scales the white texture to 2×2 and places it at the cell's pixel, offset by the
                // client and image positions, with a 1 px shift back so the square is centered on
                // the point.
                Manager.Graphics.Sprite.Transform = Matrix.Scaling(2F, 2F, 1F) * Matrix.Translation(ClientArea.X + MapImage.Area.X + point.X * scaleX - 1, ClientArea.Y + MapImage.Area.Y + point.Y * scaleY - 1, 1);
                Manager.Graphics.Sprite.Draw(Manager.Graphics.WhiteTexture, Color.Aqua);
            }
        }

        #endregion

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Map):
                    // A null map clears the grid and image and hides the window without setting
                    // Hidden, so a later map change does not show it again by itself.
                    if (Map == null)
                    {
                        MapData = null;
                        MapImage.Index = -1;
                        Hide();
                        return;
                    }

                    MapImage.Index = Map.MiniMap;
                    Title.Text = Scene.Envir.Language.GetName(Map);

                    // A map with no minimap image hides the window, recording in Hidden whether it
                    // had been visible so it can be restored later.
                    if ((Map.MiniMap == -1))
                    {
                        if (IsVisible)
                            Hidden = true;

                        Hide();
                        return;
                    }

                    if (Hidden)
                    {
                        Hidden = false;
                        Show();
                    }

                    // On a failed lookup, TryGetValue leaves MapData null, so the dot and marker
                    // updates below return without drawing anything.
                    global::Game.Envir.GEnvir.MapData.TryGetValue(Map.FileName, out this.MapData);

                    // Existing dots are refreshed against the new map; objects that are not on it
                    // have their dots removed by ObjectUpdate.
                    foreach (MapObject ob in Scene.MapControl.Objects)
                        ObjectUpdate(ob);

                    UpdateMapData();
                    break;
                // Any change in the final visibility lets the buff window recompute its position.
                case nameof(FinalVisible):
                    {
                        Scene.BuffWindow?.UpdateLocation();
                        break;
                    }

            }
        }

    }
}
