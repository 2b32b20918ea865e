/*
 * Runs and draws the game world view. On each frame, Process sets a movement tick every 100 ms and
 * an animation counter that advances every 200 ms. It then finds which map cell and which object
 * are under the mouse, and turns held mouse buttons into walk, run, turn, pick-up or attack
 * actions. After that it runs the automation helpers, the user, the other objects and the effects.
 * Draw paints the tile layers row by row, with objects drawn between rows so lower rows cover
 * higher ones, and then multiplies a separately rendered light map over the scene. ObjectsRows is
 * a per-cell index of objects, kept by AddObjectRow and RemoveObjectRow and read by mouse
 * targeting and IsBlocking.
 */
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.FlatDatabase;
using Shared.Models;
using Shared.Network.Game;
using SlimDX;
using SlimDX.Direct3D9;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static Game.Scenes.GameScene;

namespace Game.Scenes.Game
{
    /// <summary>
    /// A layer control that owns the map geometry, the per-cell object index, the object and effect
    /// lists and the light render target for the current map.
    /// </summary>
    public class MapControl : DXControl
    {
        public GameScene Scene { get; }
        /// <summary>
        /// Shortcut to the scene's user; most position maths below is relative to this object's
        /// Location.
        /// </summary>
        public UserObject User => Scene.User;

        public MapFormat MapFormat { get; set; }
        public RouteMapData MapData;

        /// <summary>
        /// The setter stores here and raises a change notification, which OnPropertyChanged uses to
        /// reload the map, while the getter always returns the user's MapInfo.
        /// </summary>
        private MapInfo _mapInfo;
        public MapInfo MapInfo
        {
            get => User.MapInfo;
            set => SetProperty(ref _mapInfo, value);
        }

        /// <summary>
        /// Mouse position in unscaled control pixels, set by OnMouseMove and converted to a map
        /// cell by UpdateMouse.
        /// </summary>
        public Point MouseLocation;
        public int MouseMapX, MouseMapY;
        /// <summary>
        /// Indexed [x, y] by map cell; a null entry means no object is recorded there. Starts at
        /// 1000 × 1000 and is replaced by ResetObjectsRows on each map load.
        /// </summary>
        public List<MapObject>[,] ObjectsRows = new List<MapObject>[1000, 1000];


        /// <summary>
        /// More logic based than Drawing, Offset due to the player not being at (0, 0) - OffSetX
        /// </summary>
        public int StartX => User.Location.X  - OffSetX;

        /// <summary>
        /// More logic based than Drawing, Offset due to the player not being at (0, 0) - OffSetY
        /// </summary>
        public int StartY => User.Location.Y  - OffSetY;

        /// <summary>
        /// Number of whole cells between the left view edge and the user's column; set from Width
        /// whenever the control is resized.
        /// </summary>
        public int OffSetX { get; set; }
        public int OffSetY { get; set; }

        /// <summary>
        /// Buttons currently held over the map, OR-ed in by OnMouseDown and read by ProcessInput
        /// every frame to keep walking or running while the button is held.
        /// </summary>
        public MouseButtons MapButtons { get; set; }

        private int _animation;
        /// <summary>
        /// Assignments go through SetProperty, and the Animation case of OnPropertyChanged dirties
        /// the texture.
        /// </summary>
        public int Animation { get => _animation; set => SetProperty(ref _animation, value); }

        private bool _autoRun;
        public bool AutoRun
        {
            get => _autoRun;
            set
            {
                // Returning early keeps repeated assignments of the same value from posting
                // duplicate chat messages.
                if (_autoRun == value) return;

                _autoRun = value;

                Scene.ReceiveMessage(new ChatMessage
                {
                    Type = MessageType.System,
                    Message = Scene.Envir.Language[_autoRun ? LanguageKey.AutoRunModeOn : LanguageKey.AutoRunModeOff]
                });
            }
        }
        /// <summary>
        /// True on only one frame per 100 ms window; Walk and the AutoRun path use it to throttle
        /// movement requests.
        /// </summary>
        public bool MoveFrame { get; private set; }

        public List<MapObject> Objects { get; set; } = new List<MapObject>();
        public List<Effect> Effects { get; set; } = new List<Effect>();

        private MapObject _mouseObject;
        public MapObject MouseObject
        {
            get => _mouseObject;
            set
            {
                // Only a real change refreshes the target window, because UpdateMouseTarget
                // assigns this property every frame.
                if (_mouseObject == value) return;

                _mouseObject = value;
                Scene.TargetWindow.UpdateDisplay();
            }
        }

        /// <summary>
        /// Light level used when the map's own light setting is Normal; see DrawLights.
        /// </summary>
        public LightSetting Light { get; set; }
        public DXTexture LTexture { get; set; }
        public Surface LSurface { get; set; }

        /// <summary>
        /// Game time at which the next MoveFrame will be raised.
        /// </summary>
        private DateTime _moveTime;

        public MapControl(GameScene scene) : base(scene)
        {
            Scene = scene;

            // Starting size; the Width and Height assignments also go through OnPropertyChanged,
            // which computes Scale and the centring offsets.
            Width = 1024;
            Height = 768;
            BackColour = Color.Black;
            IsLayer = true;
            CanSort = false;
        }

        public override void Process()
        {
            base.Process();

            // When the deadline has passed, pushes it 100 ms ahead and flags this frame as a move
            // frame; every other frame clears the flag.
            if (Manager.GameTime >= _moveTime)
            {
                _moveTime = Manager.GameTime.AddMilliseconds(100);
                MoveFrame = true;
            }
            else
                MoveFrame = false;

            

            // Ticks are 100 ns units, so dividing by 2,000,000 gives a counter that goes up once
            // every 200 ms; tile animations take it modulo their frame count.
            Animation = (int)(Manager.GameTime.Ticks / 2000000);

            // Mouse cell and target must be resolved before ProcessInput, because input reads
            // MouseMapX, MouseMapY and MouseObject.
            UpdateMouse();

            ProcessInput();

            Scene.AutoTown.Process();
            Scene.AutoAttack.Process();
            Scene.AutoMove.Process();

            // The user runs before the other objects and is skipped inside the loop so it is not
            // processed twice.
            Scene.User.Process();

            // Walking backwards means that if an entry leaves the list during its own Process, the
            // entries still to be visited keep their indices.
            for (var i = Objects.Count - 1; i >= 0; i--)
            {
                if (Objects[i] != Scene.User) Objects[i].Process();
            }

            for (var i = Effects.Count - 1; i >= 0; i--)
            {
                Effects[i].Process();
            }
        }

        private void UpdateMouse()
        {
            // Mouse cell coordinates are only updated while the mouse is over this control, so the
            // last cell is kept when the pointer is over a window. Example with 48-pixel cells:
            // pixel X 100 gives 100 / 48 = 2, plus StartX.
            if (Manager.MouseControl == this)
            {
                MouseMapX = MouseLocation.X / CellWidth + StartX;
                MouseMapY = MouseLocation.Y / CellHeight + StartY;
            }

            UpdateMouseTarget();
        }

        /// <summary>
        /// Picks MouseObject by searching square rings of cells around the mouse cell, starting
        /// with the cell itself and widening to a ring of radius 4. A live, non-item object that
        /// the pixel test hits wins at once. Failing that, the first live non-item object standing
        /// in the mouse cell is used. After that comes the last corpse found, then the last item
        /// found. If nothing qualifies, MouseObject becomes null.
        /// </summary>
        private void UpdateMouseTarget()
        {
            // Without a loaded map there are no bounds to check, so the previous MouseObject is
            // left unchanged.
            if (MapFormat == null) return;

            const int MaxSearchRange = 4; // Maximum search range around the mouse

            MapObject secondaryTarget = null;
            MapObject tertiaryTarget = null;

            // Expand search in all directions up to MaxSearchRange
            for (var range = 0; range <= MaxSearchRange; range++)
            {
                // Search both left/right and up/down in steps
                for (int dy = MouseMapY - range; dy <= MouseMapY + range; dy++)
                {
                    if (dy < 0 || dy >= MapFormat.Height)
                        continue;

                    // The top and bottom rows of a ring step by 1 to cover the whole row, while
                    // the middle rows step by range × 2 to visit only the left and right edge
                    // cells. For range 1 this yields three, two and three cells; for range 0 only
                    // the mouse cell is visited.
                    for (int dx = MouseMapX - range; dx <= MouseMapX + range;
                        dx += Math.Abs(dy - MouseMapY) == range ? 1 : range * 2)
                    {
                        if (dx < 0 || dx >= MapFormat.Width)
                            continue;

                        // Empty cells hold null rather than an empty list, because RemoveObjectRow
                        // clears them, so this check skips most cells.
                        List<MapObject> obs = ObjectsRows[dx, dy];
                        if (obs == null) continue;

                        MapObject nonItemObject = null; // Stores object only if no items are found

                        foreach (var ob in obs)
                        {
                            // Objects from another map, the user and spell objects can never
                            // become the hovered target.
                            if (ob.MapInfo != MapInfo || ob == Scene.User || ob is SpellObject) continue;

                            // Exclude Custom and Idle Wanderer monsters from the target highlighting
                            if(ob is MonsterObject monster && monster.MonsterInfo is {AI: MonsterAI.Custom or MonsterAI.IdleWanderer})
                                continue;

                            // Step 1: If the object is directly under the mouse, select it immediately
                            if (MouseMapX == dx && MouseMapY == dy || ob.MouseOver(MouseLocation.X, MouseLocation.Y))
                            {
                                // Dead monsters are ignored unless the TargetDeadMonsters setting
                                // is on; dead players and other dead objects still fall through to
                                // the corpse case.
                                if (ob.Dead && ob is MonsterObject && !Scene.Envir.Settings.TargetDeadMonsters)
                                    continue;

                                // Corpse and item candidates are overwritten by each later match
                                // instead of ending the search, so a live object anywhere within
                                // the rings still takes priority over them.
                                if (ob.Dead) // Allow selecting corpses if the setting is configured to.
                                    tertiaryTarget = ob;
                                else if (ob is ItemObject) // Prefer non-item objects over items, but fallback to items
                                    secondaryTarget = ob;
                                // Prefer non-item objectes over items, but store the first non-item object for later.
                                else if (
                                    MouseMapX == dx && MouseMapY == dy &&
                                    !ob.MouseOver(MouseLocation.X, MouseLocation.Y)
                                )
                                {
                                    // This object stands in the mouse cell but its sprite was not
                                    // hit. The first such object is kept and the loop goes on
                                    // looking for an object whose sprite is actually under the
                                    // pointer in the same cell.
                                    nonItemObject ??= ob;
                                    continue;
                                }
                                else
                                {
                                    MouseObject = ob;
                                    return;
                                }
                            }
                        }

                        // If we found a non-item object but no better choice, assign it before fallback
                        if (nonItemObject != null)
                        {
                            // This is reached only if no object in this cell was hit by pixel, so
                            // the object standing in the mouse cell beats anything in the wider
                            // rings.
                            MouseObject = nonItemObject;
                            return;
                        }
                    }
                }
            }

            // Fallback: If no direct match found, return the closest object inside range
            MouseObject = tertiaryTarget ?? secondaryTarget;
        }

        public void ProcessInput()
        {
            // Input is ignored while the user is dead, while an earlier action is still waiting or
            // queued, or before a map is known, so only one action is requested at a time.
            if(User.Dead || Manager.GameTime < User.ActionSentTime || Manager.GameTime < Scene.User.NextActionTime || Scene.User.ActionList.Count > 0 || MapInfo == null)
                return;

            // Holding Shift next to a PvP target forces a melee swing. The method then goes on, so
            // the mouse handling below can also run in the same frame.
            if (Scene.AutoAttack.PvPTarget() && Manager.Shift && User.Location.InRange(Scene.AutoAttack.Target.FinalLocation, 1))
                Scene.AutoAttack.DoMeleeAttack();

            // Direction toward the mouse cell; within two cells this is a plain facing turn,
            // otherwise it is derived from the screen angle in GetDirection.
            MirDirection dir = GetDirection();

            // AutoRun keeps running toward the mouse once per move frame even when the pointer is
            // not over the map. Any automatic move target is cleared so the two do not fight.
            if (AutoRun)
            {
                if (MoveFrame)
                {
                    Scene.AutoMove.TargetMapInfo = null;
                    Scene.AutoMove.TargetLocation = Point.Empty;
                    Run(dir);
                }
                return;
            }

            if (Manager.MouseControl != this) return;

            switch (MapButtons)
            {
                case MouseButtons.Left:
                    if (Manager.Shift)
                    {
                        // A Shift+left action is skipped during the attack cooldown, when hovering
                        // a player, or when the user cannot attack. It sends a Spell action in the
                        // mouse direction and then drops any auto-attack target and return-to-town
                        // location.
                        if (Manager.GameTime < Scene.User.AttackTime || MouseObject is PlayerObject || !User.CanAttack) break;

                        Scene.AutoAttack.ClearTarget();
                        Scene.AutoTown.ClearReturnLocation();

                        Scene.User.AttemptAction(new ActionInformation
                        {
                            Action = MirAction.Spell,
                            Direction = dir,
                            Location = Scene.User.Location,
                            MapInfo = MapInfo,
                        });
                    }

                    // Clicking the user's own cell picks up items; any other cell walks, but only
                    // when the hovered object is nothing, an item or a non-monster corpse (see
                    // IsWalkClickTarget).
                    if (MouseMapX == Scene.User.Location.X && MouseMapY == Scene.User.Location.Y)
                    {
                        Scene.PickUp();
                    }
                    else if (IsWalkClickTarget(MouseObject) && User.CanMove)
                    {
                        Scene.AutoMove.TargetMapInfo = null;
                        Scene.AutoMove.TargetLocation = Point.Empty;
                        Walk(dir);
                        Scene.AutoAttack.ClearTarget();
                        Scene.AutoTown.ClearReturnLocation();
                    }
                    break;
                // Right button runs, except when Ctrl is held over another player, which is left
                // for the inspect request in OnMouseClick.
                case MouseButtons.Right when (MouseObject is not PlayerObject || MouseObject == Scene.User || !Manager.Ctrl) && User.CanMove:
                    // More than one cell away means run; in range 1 the user only turns to face
                    // the mouse, and only if the direction differs.
                    if (!Functions.InRange(MouseMapX, MouseMapY, Scene.User.Location.X, Scene.User.Location.Y, 1))
                    {

                        Scene.AutoMove.TargetMapInfo = null;
                        Scene.AutoMove.TargetLocation = Point.Empty;
                        Run(dir);
                        Scene.AutoTown.ClearReturnLocation();
                        Scene.AutoAttack.Target = null;
                    }
                    else if (dir != Scene.User.Direction)
                        Scene.User.AttemptAction(new ActionInformation
                        {
                            Action = MirAction.Standing,
                            Direction = dir,
                            Location = Scene.User.Location,
                            MapInfo = MapInfo,
                        });
                    break;
            }
        }
        /// <summary>
        /// Walks one cell. If that cell is blocked, GetBestDirection may choose a neighbouring
        /// direction. If none can be used, the user only turns, and that turn is sent even outside
        /// a move frame.
        /// </summary>
        public void Walk(MirDirection direction)
        {
            if (!CanMoveDirection(direction, 1))
            {
                MirDirection newDirection = GetBestDirection(direction, 1);
                if (newDirection == direction)
                {
                    if (direction != Scene.User.Direction)
                        Scene.User.AttemptAction(new ActionInformation
                        {
                            Action = MirAction.Standing,
                            Direction = direction,
                            Location = Scene.User.Location,
                            MapInfo = MapInfo,
                        });

                    return;
                }

                direction = newDirection;
            }

            // The step itself is sent only on a move frame, which limits held-button walking to
            // one request per 100 ms.
            if (MoveFrame)
                Scene.User.AttemptAction(new ActionInformation
                {
                    Action = MirAction.Moving,
                    Direction = direction,
                    Location = Scene.User.Location.Move(direction, 1),
                    MapInfo = MapInfo,
                    Steps = 1
                });
        }
        /// <summary>
        /// Runs up to two cells, or one when running is not allowed or NextRunTime has not been
        /// reached. Each step is checked cumulatively, and a blocked path is shortened or
        /// redirected before a single Moving action is sent with the final step count.
        /// </summary>
        public void Run(MirDirection direction)
        {
            int steps = 1;

            if (Scene.User.CanRun && Manager.GameTime >= Scene.User.NextRunTime)
                steps = 2;

            for (int i = 1; i <= steps; i++)
            {
                // Example: running two cells where the first is free and the second is blocked. At
                // i = 2 the check fails, and GetBestDirection(direction, 1) sees the first cell
                // free and returns the same direction, so steps becomes 1.
                if (!CanMoveDirection(direction, i))
                {
                    // Only a one-cell detour is looked for, so when another direction is chosen
                    // the run is cut to a single step.
                    MirDirection newdir = GetBestDirection(direction, 1);

                    if (newdir == direction)
                    {
                        // Blocked on the very first cell with no alternative: the user only turns,
                        // as in Walk.
                        if (i == 1)
                        {
                            if (direction != Scene.User.Direction)
                                Scene.User.AttemptAction(new ActionInformation
                                {
                                    Action = MirAction.Standing,
                                    Direction = direction,
                                    Location = Scene.User.Location,
                                    MapInfo = MapInfo,
                                });
                            return;
                        }

                        steps = i - 1;
                    }
                    else
                        steps = 1;

                    direction = newdir;
                    break;
                }
            }

            Scene.User.AttemptAction(new ActionInformation
            {
                Action = MirAction.Moving,
                Direction = direction,
                Location = Scene.User.Location.Move(direction, steps),
                MapInfo = MapInfo,
                Steps = steps
            });
        }


        /// <summary>
        /// Picks a direction to step when the requested one is blocked after distance cells. It
        /// first computes the sector the raw mouse pixel falls in, measured clockwise from straight
        /// up around the screen centre. If that equals the requested direction it uses the next one
        /// over. It then tries that direction, then its mirror on the other side of the requested
        /// one, and otherwise returns the original direction.
        /// </summary>
        public MirDirection GetBestDirection(MirDirection dir, int distance)
        {
            // With no map, the requested direction is returned unchanged; with a map, an open end
            // cell also returns it unchanged.
            if (MapFormat == null) return dir;

            //Can move directly forward
            var endPoint = Scene.User.Location.Move(dir, distance);
            if (endPoint.X >= 0 && endPoint.Y >= 0 && endPoint.X < MapFormat.Width && endPoint.Y < MapFormat.Height && !IsBlocking(endPoint))
                return dir;

            // Calculate target direction

            float midPointX = Width / CellWidth / 2;
            float midPointY = Height / CellHeight / 2;

            // Pixel centre of the cell under which the user is drawn; the mouse angle is measured
            // from here.
            PointF screenCenter = new PointF(midPointX * CellWidth + CellWidth / 2, midPointY * CellHeight + CellHeight / 2);
            PointF topCentre = screenCenter;
            topCentre.Y = 0;

            PointF target = MouseLocation;

            // The target is shifted so the centre lies one hypotenuse below topCentre, which puts
            // both points on the same circle. The law of cosines with two equal sides then gives
            // the clockwise angle from straight up.
            float hypotenuse = (float)Functions.Distance(screenCenter, target);

            target.Y -= screenCenter.Y;
            screenCenter.Y += hypotenuse;
            target.Y += hypotenuse;

            double a = Functions.Distance(target, topCentre);
            double b = Math.Acos((hypotenuse * hypotenuse + hypotenuse * hypotenuse - a * a) / (2F * hypotenuse * hypotenuse));

            b *= (180 / Math.PI);
            b %= 360;

            if (MouseLocation.X < screenCenter.X)
                b = 360 - b;

            // Unlike GetDirection, no half-sector offset is added here, so each 45° sector starts
            // at straight up instead of being centred on it.
            MirDirection direction = (MirDirection)(1 + (int)(b / 45));

            //Test Directions Left and right of mouse direction
            if (direction == dir)
                direction = dir.ShiftDirection(1);

            // Mirrors the chosen side: if direction is one step clockwise from dir, left is one
            // step anticlockwise.
            MirDirection left = dir.ShiftDirection(-(direction - dir));

            //What direction is closest to mouse and can be travelled
            if (CanMoveDirection(direction, distance))
                return direction;

            if (CanMoveDirection(left, distance))
                return left;
            return dir;
        }
        /// <summary>
        /// True only if every cell from 1 to distance along dir is free; for distance 2 both the
        /// next and the following cell are tested.
        /// </summary>
        private bool CanMoveDirection(MirDirection dir, int distance)
        {
            for (int i = 1; i <= distance; i++)
            {
                Point p = Scene.User.Location.Move(dir, i);
                if (IsBlocking(p)) return false;
            }
            return true;
        }
        /// <summary>
        /// A cell blocks when there is no map, when it is outside the map, when it is a wall, or
        /// when any object recorded there reports Blocking.
        /// </summary>
        public bool IsBlocking(Point p)
        {
            if (MapFormat == null) return true;

            if (p.X < 0 || p.Y < 0 || p.X >= MapFormat.Width || p.Y >= MapFormat.Height) return true;
            
            // Walls are a flat row-major array, so cell (x, y) is at x + y × Width.
            if (MapFormat.Walls[p.X + (p.Y * MapFormat.Width)]) return true;


            // Try to get a valid spatial cell
            if (!IsValidObjectRow(p)) return false;

            var obs = ObjectsRows[p.X, p.Y];
            
            return obs?.Any(ob => ob.Blocking) ?? false;
        }

        /// <summary>
        /// Paints in layers: tiles with objects interleaved, the castle war overlay, effects, then
        /// names, health, quest icons, chat and damage numbers, and finally the hovered name and
        /// the light map on top of everything.
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            if (MapFormat == null)
                return;

            DrawMap();
            DrawCastleWarZoneOverlay();

            foreach (var effect in Effects)
                effect.BeginDraw();

            foreach (var ob in Objects)
            {
                // The hovered object is skipped so its name can be drawn once, last, above every
                // other name.
                if (ob.Dead || ob.MapInfo != MapInfo || ob == MouseObject) continue;

                switch (ob)
                {
                    case PlayerObject:
                        if (!Scene.Envir.Settings.DrawPlayerNames) continue;
                        break;
                    case MonsterObject:
                        if (!Scene.Envir.Settings.DrawMonsterNames) continue;
                        break;
                    case NPCObject:
                        if (!Scene.Envir.Settings.DrawNPCNames) continue;
                        break;
                    // Item names also have to pass the scene's item filter as well as the
                    // DrawItemNames setting.
                    case ItemObject item:
                        if (!Scene.Envir.Settings.DrawItemNames) continue;
                        if (!Scene.IsValidFilter(item)) continue;
                        break;
                }
                
                ob.DrawName();
            }

            foreach (var ob in Objects)
            {
                if (ob.MapInfo != MapInfo) continue;

                // Health, poisons and buffs are drawn together and only when the object allows it;
                // quest icons and chat bubbles are drawn for every object on the map.
                if (ob.CanDrawHealth())
                {
                    ob.DrawHealth();
                    ob.DrawPoisons();
                    ob.DrawBuffs();
                }

                ob.DrawQuestIcon();
                ob.DrawChat();
            }

            if (Scene.Envir.Settings.DrawDamageNumbers)
                foreach (var ob in Objects)
                {
                    if (ob.MapInfo != MapInfo)  continue;
                    ob.DrawDamage();
                }

            // Last
            MouseObject?.DrawName();

            //lights
            DrawLights();
        }

        /// <summary>
        /// Draws the tile layers for the visible area plus a four-cell margin. The background and
        /// middle layers go in one pass. A second pass then draws the front layer row by row, with
        /// objects on each row drawn right after that row's tiles, so things lower on screen cover
        /// things above them. The user and the hovered object are drawn again at the end.
        /// </summary>
        private void DrawMap()
        {
            int minX = Math.Max(0, StartX - 4);
            float maxX = Math.Min(MapFormat.Width - 1, StartX + Width / CellWidth + 4);
            int minY = Math.Max(0, StartY - 4);
            float maxY = Math.Min(MapFormat.Height - 1, StartY + Height / CellHeight + 4);

            Manager.Graphics.Device.Clear(ClearFlags.Target, Color.Black, 0, 0);

            for (var y = minY; y <= maxY; y++)
            {
                for (var x = minX; x <= maxX; x++)
                {
                    var cell = MapFormat.GetCell(x, y);

                    if (cell == null) continue;

                    DXImageLibrary library;

                    // Note: This is all based on (0, 0) (top.left corner) and ignores moving the screen left and right for movement

                    //background
                    if ((x % 2 == 0) && (y % 2 == 0) && cell.BackIndex >= 0)
                    {
                        library = Scene.Envir.GetLibrary(DXImageFile.Tilesc, cell.BackLibraryIndex, MirGender.Male);

                        if (library?.TryGetImage(cell.BackIndex, out DXImage image) == true)
                        {
                          
                            // Screen position is the cell offset from the view's top-left cell
                            // minus the user's in-progress movement offset, so the map scrolls
                            // smoothly between cells.
                            int drawX = ((x - StartX) * CellWidth) - Scene.User.MovementX;
                            int drawY = ((y - StartY) * CellHeight) - Scene.User.MovementY;

                            if (drawX + image.Width >= 0 && drawY + image.Height >= 0 &&
                                    drawX <= Width &&
                                    drawY <= Height)
                            {
                                if (image.TryGetTexture(out DXTexture t))
                                {
                                    Manager.Graphics.Sprite.Transform = Matrix.Translation(drawX, drawY, 0);
                                    Manager.Graphics.Sprite.Draw(t, Color.White);
                                }
                            }
                        }
                    }

                    //middle (outside layer)
                    library = Scene.Envir.GetLibrary(DXImageFile.Tilesc, cell.MiddleLibraryIndex, MirGender.Male);

                    if (library != null)
                    {
                        int index = cell.MiddleIndex;
                        if (index >= 0)
                        {

                            bool blend = false, outside = false;

                            // Animation byte: 255 means blended and offset; otherwise bit 0x80
                            // means blended and offset, and the low four bits give the frame
                            // count. Example: 0x84 is blended with 4 frames, so index advances by
                            // Animation % 4.
                            if (cell.MiddleAnimationFrame > 0)
                            {
                                if (cell.MiddleAnimationFrame == 255) // Blended with outside
                                {
                                    blend = true;
                                    outside = true;
                                }
                                else if (cell.MiddleAnimationFrame < 255)
                                {
                                    int animationFrame = cell.MiddleAnimationFrame;

                                    if ((animationFrame & 0x80) > 0) // blend
                                    {
                                        blend = true;

                                        outside = true;
                                        animationFrame &= 0x7F; // remove blend mask;
                                    }

                                    // Values of 0 or 1 after the blend bit is removed mean a still
                                    // tile. The frame count uses the raw byte & 15, which also
                                    // drops the 0x80 bit.
                                    if (animationFrame > 1) // if animation frame = 0 or 1 = no animation
                                        index += Animation % (cell.MiddleAnimationFrame & 15); // framecount
                                }
                            }

                            if (library.TryGetImage(index, out DXImage image))
                            {
                                // Images of 48 × 32 or 96 × 64 are placed at the top of their
                                // cell. Any other size is bottom-aligned, with its lower edge on
                                // the bottom of row y, so tall images reach upward into earlier
                                // rows.
                                bool topAligned = image.Width == 48 && image.Height == 32 || image.Width == 96 && image.Height == 64;
                                int drawX = ((x - StartX) * CellWidth) - Scene.User.MovementX;
                                int drawY = (topAligned) ? ((y - StartY) * CellHeight) - Scene.User.MovementY
                                                            : ((y - StartY + 1) * CellHeight) - image.Height - Scene.User.MovementY;

                                // Offsets stored with the image are applied only to blended or
                                // offset tiles.
                                if (outside)
                                {
                                    drawX += image.OffsetX;
                                    drawY += image.OffsetY;
                                }

                                if (drawX + image.Width >= 0 && drawY + image.Height >= 0 &&
                                    drawX <= Width &&
                                    drawY <= Height)
                                {
                                    if (image.TryGetTexture(out DXTexture t))
                                    {
                                        // Additive blending is turned on only for this one sprite
                                        // and turned off straight after, so later sprites draw
                                        // normally.
                                        if (blend)
                                            Manager.Graphics.SetBlend(true, 1F);

                                        Manager.Graphics.Sprite.Transform = Matrix.Translation(drawX, drawY, 0);
                                        Manager.Graphics.Sprite.Draw(t, Color.White);

                                        if (blend)
                                            Manager.Graphics.SetBlend(false);
                                    }
                                }

                            }
                        }
                    }
                }
            }

            // End Of Back Layers

            DXTexture tx;

            int yOffset = 0;

            // On the map with Id 202, objects are drawn with the row whose index is their MapDrawY
            // plus 4, so they come after four more rows of front tiles.
            if (MapInfo.Id == 202) yOffset = 4;

            // The front pass scans 23 rows below the view, because bottom-aligned tall images
            // rooted below the screen can still reach up into it.
            maxY = Math.Min(MapFormat.Height - 1, StartY + Height / CellHeight + 23);


            //objects (world)
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    var cell = MapFormat.GetCell(x, y);

                    if (cell is not { FrontIndex: >= 0 }) continue;

                    DXImageLibrary library = Scene.Envir.GetLibrary(DXImageFile.Tilesc, cell.FrontLibraryIndex, MirGender.Male);
                    
                    if (library == null) continue;

                    int index = cell.FrontIndex;

                    // Front tiles from library index 3 always use image offsets, and the animation
                    // byte can also turn offsets on.
                    bool blend = false, outside = cell.FrontLibraryIndex == 3;
                    
                    if (cell.FrontAnimationFrame > 0)
                    {
                        if (cell.FrontAnimationFrame == 255) // Blended with outside
                        {
                            blend = true;
                            outside = true;
                        }
                        else if (cell.FrontAnimationFrame < 255)
                        {
                            int animationFrame = cell.FrontAnimationFrame;

                            if ((animationFrame & 0x80) > 0) // blend
                            {
                                blend = true;

                                outside = true;
                                animationFrame &= 0x7F; // remove blend mask;
                            }

                            if (animationFrame > 1) // if animation frame = 0 or 1 = no animation
                                index += (int)(Manager.GameTime.Ticks / 2000000 % (cell.FrontAnimationFrame & 15)); // framecount
                        }
                    }

                    if (!library.TryGetImage(index, out DXImage image)) continue;

                    int drawX = ((x - StartX) * CellWidth) - Scene.User.MovementX;
                    int drawY = (image.Width == 48 && image.Height == 32 || image.Width == 96 && image.Height == 64) ? ((y - StartY) * CellHeight) - Scene.User.MovementY
                                                                                                                      : ((y - StartY + 1) * CellHeight) - image.Height - Scene.User.MovementY;

                    if (outside)
                    {
                        drawX += image.OffsetX;
                        drawY += image.OffsetY;
                    }

                    if (drawX + image.Width < 0 || drawY + image.Height < 0 ||
                        drawX > Width ||
                        drawY > Height) continue;

                    if (!image.TryGetTexture(out tx)) continue;

                    if (blend)
                        Manager.Graphics.SetBlend(true, 1F);

                    Manager.Graphics.Sprite.Transform = Matrix.Translation(drawX, drawY, 0);
                    Manager.Graphics.Sprite.Draw(tx, Color.White);

                    if (blend)
                        Manager.Graphics.SetBlend(false);
                }

                // Objects are drawn right after the front tiles of the row they are drawn on,
                // giving back-to-front ordering across rows.
                foreach (var ob in Objects)
                {
                    if (!ob.IsVisible || ob.MapInfo != MapInfo || ob.MapDrawY + yOffset != y) continue;
               
                    ob.BeginDraw();
                }
            }

            // The user is drawn once more at 70% opacity, so it stays visible when tall front
            // tiles cover it; opacity is reset straight after.
            Manager.Graphics.SetOpacity(0.7F);
            Scene.User.BeginDraw();
            Manager.Graphics.SetOpacity();
            if(MouseObject is {IsVisible: true})
                MouseObject.BeginDraw(true);
        }
        /// <summary>
        /// Renders a light map into LSurface and multiplies it over the scene. The map's own light
        /// setting is used, or the Light property when the map setting is Normal. Full light with a
        /// living user skips all of this.
        /// </summary>
        private void DrawLights()
        {
            LightSetting light = MapInfo.Light == LightSetting.Normal ? Light : MapInfo.Light;

            if (!Scene.User.Dead && light == LightSetting.Light)
                return;
            
            Scene.Envir.LightTexture.CreateTexture();

            Surface oldSurface = Manager.Graphics.CurrentSurface;

            Manager.Graphics.SetSurface(LSurface);

            if (!Scene.User.Dead)
            {
                // Dawn starts from black, other settings from dark grey (35, 35, 35); the light
                // sprites then brighten areas from this floor.
                Manager.Graphics.Device.Clear(ClearFlags.Target, light == LightSetting.Dawn ? Color.Black : Color.FromArgb(35, 35, 35), 0, 0);

                Manager.Graphics.Device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
                // With the Maximum blend operation, overlapping lights keep the brighter value per
                // channel instead of adding, so clusters of lights never blow out.
                Manager.Graphics.Device.SetRenderState(RenderState.BlendOperation, BlendOperation.Maximum);

                int minX = Math.Max(0, StartX - 10);
                float maxX = Math.Min(MapFormat.Width - 1, StartX + Area.Width / CellWidth+ 10);
                int minY = Math.Max(0, StartY - 10);
                float maxY = Math.Min(MapFormat.Height - 1, StartY + Area.Height / CellHeight+ 10);

                for (var y = minY - minY; y <= maxY; y++)
                {
                    for (var x = minX - minX; x <= maxX; x++)
                    {
                        MapCell tile = MapFormat.GetCell(x, y);

                        var cellLight = tile.Light;

                        // Only cell light values from 1 to 19 are drawn, scaled by light / 5; a
                        // value of 10 draws the light texture at twice its size, centred on the
                        // cell.
                        if (cellLight <= 0 || cellLight >= 20) continue;

                        var drawX = ((x - StartX) * CellWidth) - Scene.User.MovementX + CellWidth / 2;
                        var drawY = ((y - StartY) * CellHeight) - Scene.User.MovementY + CellHeight / 2;

                        float scale = tile.Light / 5F;

                        Manager.Graphics.Sprite.Transform = Matrix.Scaling(scale, scale, 0) * Matrix.Translation(drawX - LightTexture.Width * scale / 2F, drawY - LightTexture.Height * scale / 2F, 0);
                        Manager.Graphics.Sprite.Draw(Scene.Envir.LightTexture.Texture, Color.White); 
                    }
                }

                foreach (var ob in Objects)
                {
                    if (ob.Light <= 0 || ob.Dead) continue;

                    int drawX = ob.DrawX - ob.ObjectArea.X + CellWidth / 2;
                    int drawY = ob.DrawY - ob.ObjectArea.Y + CellHeight / 2;

                    // Object lights are capped at 15 and scaled by light / 10, so any value of 15
                    // or more gives 1.5 times size.
                    float scale = Math.Min(ob.Light, 15) / 10F;

                    Manager.Graphics.Sprite.Transform = Matrix.Scaling(scale, scale, 0) * Matrix.Translation(drawX - LightTexture.Width * scale / 2F, drawY - LightTexture.Height * scale / 2F, 0);
                    // Players, guards, wanderers and non-monsters glow white; other monsters glow
                    // IndianRed.
                    Color c = ob is PlayerObject ? Color.White : ob is MonsterObject mob ? (mob.MonsterInfo.AI is MonsterAI.Guard or MonsterAI.Wanderer ? Color.White : Color.IndianRed) : Color.White;

                    Manager.Graphics.Sprite.Draw(Scene.Envir.LightTexture.Texture, c);
                }

                foreach (var effect in Effects)
                {
                    if (effect.Light <= 0) continue;

                    int drawX = effect.DrawX - effect.ObjectArea.X + CellWidth / 2;
                    int drawY = effect.DrawY - effect.ObjectArea.Y + CellHeight / 2;

                    float scale = Math.Min(effect.Light, 15) / 10F;

                    Manager.Graphics.Sprite.Transform = Matrix.Scaling(scale, scale, 0) * Matrix.Translation(drawX - LightTexture.Width * scale / 2F, drawY - LightTexture.Height * scale / 2F, 0);
                    Manager.Graphics.Sprite.Draw(Scene.Envir.LightTexture.Texture, effect.LightColour);
                }
            }
            else
            {
                // A dead user gets a solid IndianRed map, which tints the whole scene red when
                // multiplied.
                Manager.Graphics.Device.Clear(ClearFlags.Target, Color.IndianRed, 0, 0);
            }

            Manager.Graphics.SetSurface(oldSurface);

            // Source factor Zero and destination factor SourceColor make the final colour equal to
            // scene × light map, so black areas of the light map stay dark and white areas are
            // unchanged.
            Manager.Graphics.Device.SetRenderState(RenderState.SourceBlend, Blend.Zero);
            Manager.Graphics.Device.SetRenderState(RenderState.DestinationBlend, Blend.SourceColor);

            Manager.Graphics.Sprite.Transform = Matrix.Scaling(Scale.Width, Scale.Height, 1F) * Matrix.Translation((int)(DrawOffset.X * Scale.Width), (int)(DrawOffset.Y * Scale.Height), 0);
            Manager.Graphics.Sprite.Draw(LTexture, Color.White);
        }

        /// <summary>
        /// Shades the castle war zone while a war is active and the user is on that map. The whole
        /// area is filled only when the user stands inside it; the border is always outlined. Zone
        /// bounds are exclusive at X + Width and Y + Height.
        /// </summary>
        private void DrawCastleWarZoneOverlay()
        {
            if (!Scene.CastleWarActive || Scene.CastleWarZoneMap == null)
                return;

            if (MapInfo?.Id != Scene.CastleWarZoneMap.Id)
                return;

            Rectangle zone = Scene.CastleWarZoneBounds;

            if (zone.Width <= 0 || zone.Height <= 0)
                return;

            Point playerLocation = Scene.User.Location;
            bool playerInsideZone = playerLocation.X >= zone.X && playerLocation.X < zone.X + zone.Width && playerLocation.Y >= zone.Y && playerLocation.Y < zone.Y + zone.Height;
            Color fillColor = Color.FromArgb(40, 255, 40, 40);
            Color borderColor = Color.FromArgb(190, 255, 70, 70);

            if (playerInsideZone)
            {
                for (int y = zone.Y; y < zone.Y + zone.Height; y++)
                {
                    for (int x = zone.X; x < zone.X + zone.Width; x++)
                    {
                        DrawTileOverlay(x, y, fillColor);
                    }
                }
            }

            // Top and bottom rows cover the full width. The side columns below skip the corner
            // rows so that no corner gets the translucent border colour twice.
            for (int x = zone.X; x < zone.X + zone.Width; x++)
            {
                DrawTileOverlay(x, zone.Y, borderColor);
                DrawTileOverlay(x, zone.Y + zone.Height - 1, borderColor);
            }

            for (int y = zone.Y + 1; y < zone.Y + zone.Height - 1; y++)
            {
                DrawTileOverlay(zone.X, y, borderColor);
                DrawTileOverlay(zone.X + zone.Width - 1, y, borderColor);
            }
        }

        /// <summary>
        /// Tints one cell by stretching WhiteTexture by CellWidth × CellHeight at the cell's
        /// scrolled position; cells wholly off screen are skipped.
        /// </summary>
        private void DrawTileOverlay(int tileX, int tileY, Color color)
        {
            int drawX = ((tileX - StartX) * CellWidth) - Scene.User.MovementX;
            int drawY = ((tileY - StartY) * CellHeight) - Scene.User.MovementY;

            if (drawX + CellWidth < 0 || drawY + CellHeight < 0 || drawX > Width || drawY > Height)
                return;

            Manager.Graphics.Sprite.Transform = Matrix.Scaling(CellWidth, CellHeight, 1) * Matrix.Translation(drawX, drawY, 0);
            Manager.Graphics.Sprite.Draw(Manager.Graphics.WhiteTexture, color);
        }

        /// <summary>
        /// Takes an object out of its cell list. The list is set to null once it is empty, so cells
        /// with no objects read as null in targeting and blocking checks.
        /// </summary>
        public void RemoveObjectRow(MapObject ob, Point location)
        {
            if (!IsValidObjectRow(location))
                return;

            List<MapObject> Obs = ObjectsRows[location.X, location.Y];
   
            if(Obs != null)
            {
                Obs.Remove(ob);

                if (Obs.Count == 0)
                    ObjectsRows[location.X, location.Y] = null;
            }
        }

        /// <summary>
        /// Records an object in a cell, growing the grid when the cell lies beyond it. Negative
        /// coordinates stay invalid after growing, so those objects are not indexed.
        /// </summary>
        public void AddObjectRow(MapObject ob, Point location)
        {
            if (!IsValidObjectRow(location))
            {
                EnsureObjectsRowsCapacity(location.X + 1, location.Y + 1);
                if (!IsValidObjectRow(location))
                    return;
            }

            List<MapObject> Obs = ObjectsRows[location.X, location.Y];

            if (Obs == null)
                ObjectsRows[location.X, location.Y] = Obs = new List<MapObject>();

            Obs.Add(ob);
        }

        private bool IsValidObjectRow(Point location)
        {
            return location.X >= 0 &&
                   location.Y >= 0 &&
                   location.X < ObjectsRows.GetLength(0) &&
                   location.Y < ObjectsRows.GetLength(1);
        }

        /// <summary>
        /// Grows the grid to at least width × height and copies the existing lists over; it never
        /// shrinks. Example: a 1000 × 1000 grid asked to fit (1200, 50) becomes 1201 × 1000.
        /// </summary>
        private void EnsureObjectsRowsCapacity(int width, int height)
        {
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);

            int oldWidth = ObjectsRows.GetLength(0);
            int oldHeight = ObjectsRows.GetLength(1);

            if (width <= oldWidth && height <= oldHeight)
                return;

            var newRows = new List<MapObject>[
                Math.Max(width, oldWidth),
                Math.Max(height, oldHeight)
            ];

            for (int x = 0; x < oldWidth; x++)
            {
                for (int y = 0; y < oldHeight; y++)
                {
                    newRows[x, y] = ObjectsRows[x, y];
                }
            }

            ObjectsRows = newRows;
        }

        /// <summary>
        /// Discards every cell list and allocates a fresh grid of at least 1000 × 1000, even for
        /// smaller maps.
        /// </summary>
        private void ResetObjectsRows(int width, int height)
        {
            width = Math.Max(width, 1000);
            height = Math.Max(height, 1000);

            ObjectsRows = new List<MapObject>[width, height];
        }

        /// <summary>
        /// A left-click target must be alive and be either another player or a monster that is not
        /// one of the user's pets, not owned by an allied pet owner and not a guard or wanderer.
        /// </summary>
        private bool ValidTarget(MapObject ob)
        {
            if (ob == null || ob == Scene.User)
                return false;

            switch (ob)
            {
                case PlayerObject:
                    break;
                case MonsterObject monsterObject:
                    if (Scene.Pets.Any(p => p.Id == monsterObject.Id)) return false;
                    if (!string.IsNullOrEmpty(monsterObject.PetOwner) && Scene.IsAllyPet(monsterObject.PetOwner)) return false;
                    if(monsterObject.MonsterInfo.AI is MonsterAI.Guard or MonsterAI.Wanderer) return false;
                    break;
                default:
                    return false;
            }

            return !ob.Dead;
        }

        /// <summary>
        /// Clicking on nothing, an item or a non-monster corpse counts as clicking the ground, so a
        /// left click walks there instead of treating it as a target.
        /// </summary>
        private static bool IsWalkClickTarget(MapObject mouseObject)
        {
            return mouseObject == null || mouseObject is ItemObject ||
                   (mouseObject.Dead && mouseObject is not MonsterObject);
        }

        public MirDirection GetDirection() => GetDirection(MouseMapX, MouseMapY);

        /// <summary>
        /// Within two cells this simply turns toward the cell. Further away it converts the angle
        /// from the screen centre to the mouse cell's centre into one of eight directions.
        /// </summary>
        public MirDirection GetDirection(int mouseX, int mouseY)
        {
            //This just means to turn
            if (Functions.InRange(Scene.User.Location.X, Scene.User.Location.Y, mouseX, mouseY, 2))
                return Functions.DirectionFromPoint(Scene.User.Location.X, Scene.User.Location.Y, mouseX, mouseY);

            // Calculate target direction instead of turning.
            var midPointX = Width / CellWidth / 2F;
            var midPointY = Height / CellHeight / 2F;

            PointF screenCenter = new PointF(midPointX * CellWidth + CellWidth / 2, midPointY * CellHeight + CellHeight / 2);
            PointF topCentre = screenCenter;
            topCentre.Y = 0;

            // Rebuilds the mouse point from the target cell's offset to the user, so the angle
            // depends on the cell and not on where inside the cell the pointer sits.
            PointF mPoint = new PointF(((mouseX - User.Location.X) + midPointX) * CellWidth + CellWidth / 2, ((mouseY - User.Location.Y) + midPointY) * CellHeight + CellHeight / 2);

            var hypotenuse = (float)Functions.Distance(screenCenter, mPoint);

            // Relative to the shifted target, the centre now sits exactly one hypotenuse below
            // topCentre, so topCentre lies on the same circle as the target. With the mouse straight
            // to the right, a = hypotenuse × √2, cos b = 0 and b = 90°.
            mPoint.Y -= screenCenter.Y;
            screenCenter.Y += hypotenuse;
            mPoint.Y += hypotenuse;

            double a = Functions.Distance(mPoint, topCentre);
            double b = Math.Acos((hypotenuse * hypotenuse + hypotenuse * hypotenuse - a * a) / (2F * hypotenuse * hypotenuse));
            b *= (180 / Math.PI);

            if (mPoint.X < screenCenter.X)
                b = 360 - b;

            b += 360 / 16D;//offset so you face exactly where clicking rather than diagonal from it

            // Example: a raw angle of 350° becomes 372.5°, then 12.5° after the modulo, which is
            // in sector 0; 30° becomes 52.5°, which is in sector 1.
            b %= 360;

            //now work out which dir given the angle
            return (MirDirection)(1 + (int)(b / 45));
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Divides by both the scene scale and this control's scale; at a combined scale of 2,
            // window pixel 400 becomes control pixel 200.
            MouseLocation = new Point(
                (int)Math.Round(e.X / (Scene.Scale.Width * Scale.Width)),
                (int)Math.Round(e.Y / (Scene.Scale.Height * Scale.Height)));
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Held buttons are accumulated so ProcessInput keeps acting while they stay down. Any
            // automatic move or attack location is dropped and the run timer is reset.
            MapButtons |= e.Button;
            Scene.AutoMove.ClearUserTargetLocation();
            Scene.AutoAttack.ClearTargetLocation();
            User.CanRunTime = DateTime.MinValue;
            
            switch (e.Button)
            {
                case MouseButtons.Left:
                {
                    ItemSelection selectedItem = Scene.SelectedItem;

                    // A left click while an item is picked up drops the item, and the Left bit is
                    // cleared so the same press does not also move the user.
                    if (selectedItem != null)
                    {
                        MapButtons &= ~e.Button;

                        switch (selectedItem.Grid.GridType)
                        {
                            case GridType.Inventory:
                            case GridType.SkillBar:
                            case GridType.CompanionEquipment:
                                // Inventory, skill bar and companion equipment items are sent as
                                // an ItemMove naming only the source grid and item.
                                Scene.Envir.Enqueue(new ItemMove
                                {
                                    GridFrom = selectedItem.Grid.GridType,
                                    ItemId = selectedItem.Item.Id
                                });
                                break;
                            case GridType.Inspect:

                                // For an inspected item, an amount window opens with the full
                                // amount preselected; ItemDrop is sent only when the confirmed
                                // amount is positive.
                                ItemAmountWindow window = new ItemAmountWindow(Scene, new UserItem(selectedItem.Item),
                                    LanguageKey.ItemDrop, 1, selectedItem.Item.Amount);

                                if (window.NumberPad.NumberBox.TextBox != null)
                                {
                                    window.NumberPad.NumberBox.TextBox.Text = selectedItem.Item.Amount.ToString();
                                    window.NumberPad.NumberBox.TextBox.SelectAll();
                                }

                                window.ConfirmButton.MouseClick += (_, _) =>
                                {
                                    if (window.Amount <= 0) return;
                                    
                                    Scene.Envir.Enqueue(new ItemDrop
                                    {
                                        Id = selectedItem.Item.Id,
                                        Amount = window.Amount
                                    });
                                };

                                break;
                        }

                        Scene.SelectedItem = null;
                        break;
                    }

                    // Clicking anything that fails ValidTarget clears the auto-attack target; a
                    // valid click sets it, and for monsters also the magic target.
                    if (!ValidTarget(MouseObject))
                    {
                        Scene.AutoAttack.ClearTarget();
                        break;
                    }

                    Scene.AutoAttack.UserTarget = MouseObject;

                    if (Scene.AutoAttack.UserTarget is MonsterObject mob)
                        Scene.AutoAttack.MagicTarget = mob;
                    break;
                }
            }            
        }
        public override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            switch (e.Button)
            {
                //Mouse Buttons
                case MouseButtons.Left:
                    AutoRun = false;

                    // NPC dialogs are opened at most once per 500 ms, with NPCTime as the shared
                    // throttle.
                    if (MouseObject is NPCObject npc && Manager.GameTime >= Scene.NPCTime)
                    {
                        Scene.NPCTime = Manager.GameTime.AddMilliseconds(500);
                        Scene.Envir.Enqueue(new NPCOpen { Id = npc.Id });
                    }
                    break;
                case MouseButtons.Right:
                    AutoRun = false;
                    if (MouseObject is PlayerObject && Manager.Ctrl)
                        Scene.Envir.Enqueue(new InspectPlayer { Name = MouseObject.Name });

                    break;
                case MouseButtons.Middle:
                    // The middle button toggles AutoRun and switches off auto play, so the two
                    // never run together.
                    AutoRun = !AutoRun;
                    Scene.AutoPlayOff();
                    break;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Area changed/ visible area changed
            switch (propertyName)
            {
                case nameof(Width):
                case nameof(Height):
                    // Scale maps scene size to control size. The offsets put the user's cell at
                    // the middle column and row of the view; with 48-pixel cells, 1024 / 48 = 21
                    // and 21 / 2 = 10 columns.
                    Scale = new SizeF(Scene.Width / Width, Scene.Height / Height);
                    
                    OffSetX = (int)(Width / CellWidth / 2);
                    OffSetY = (int)(Height / CellHeight / 2);
                    break;
                case nameof(MapInfo):
                    // The previous map is closed before anything else, whether a new one loads or
                    // not.
                    MapFormat?.Close();

                    // With no map, a blank 1000 × 1000 format and an empty object grid are used,
                    // so drawing and hit tests keep working.
                    if (MapInfo == null)
                    {
                        MapFormat = new MapFormat(1000, 1000);
                        ResetObjectsRows(1000, 1000);
                        MapData = null;
                        Scene.MiniMapWindow.Map = null;
                        break;
                    }

                    // Route data is looked up by file name; if none exists, MapData is left null.
                    GEnvir.MapData.TryGetValue(MapInfo.FileName, out MapData);

                    var filePath = Path.Combine(Scene.Envir.Settings.MapPath, MapInfo.FileName + ".MMap");

                    // A missing .MMap file also falls back to a blank map, but MapData keeps any
                    // route data that was found.
                    if (!File.Exists(filePath))
                    {
                        MapFormat = new MapFormat(1000, 1000);
                        ResetObjectsRows(1000, 1000);
                        Scene.MiniMapWindow.Map = null;
                        break;
                    }

                    MapFormat = new MapFormat(File.ReadAllBytes(filePath));
                    // The object grid is rebuilt at the new map's size, so any objects indexed on
                    // the previous map are forgotten.
                    ResetObjectsRows(MapFormat.Width, MapFormat.Height);
                    Scene.MiniMapWindow.Map = MapInfo;
                    break;
                case nameof(Animation):
                    DirtyTexture();
                    break;
            }
        }

        #region Disposable

        /// <summary>
        /// Besides the base texture, keeps a render target for the light map the same size as the
        /// control's area. It is recreated only when that size changes, so the previous texture and
        /// surface are disposed first.
        /// </summary>
        protected override void CreateTexture()
        {
            base.CreateTexture();

            int width = (int)Math.Round(Area.Width);
            int height = (int)Math.Round(Area.Height);

            if (LTexture == null || LTexture.Width != width || LTexture.Height != height)
            {
                LTexture?.Dispose();
                LSurface?.Dispose();

                LTexture = new DXTexture(Manager.Graphics.Device, width, height, 1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);
                LSurface = LTexture.GetSurfaceLevel(0);

                Resource_Created();   
            }
        }
        /// <summary>
        /// Releases the light render target and nulls both references, so the next CreateTexture
        /// call rebuilds them.
        /// </summary>
        public override void Resource_Dispose()
        {
            base.Resource_Dispose();

            LTexture?.Dispose();
            LSurface?.Dispose();

            LTexture = null;
            LSurface = null;
        }
        #endregion
    }
}
