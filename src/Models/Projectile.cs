/*
 * Moves a spell sprite in a straight line from its caster toward either a map object or a map
 * cell, and removes it on arrival or when it leaves the view. The static factory picks the start
 * point, image library and frame range for each projectile type. Each call to Process recomputes
 * the facing, the travel time and the current draw position from the game time elapsed since the
 * animation started, so it can run every frame. Changing the target re-runs Process at once.
 */
using Game.Scenes;
using Shared;
using Shared.Enums;
using Shared.Helpers;
using System;
using System.Diagnostics;
using System.Drawing;

namespace Game.Models;

public class Projectile : Effect
{
    public ProjectileType Type { get; }

    /// <summary>
    /// Map cell aimed at when Target is null. Process converts it to pixels relative to the map
    /// view's start cell.
    /// </summary>
    public Point TargetLocation
    {
        get => field;
        set
        {
            // Equal values return early, so assigning the same cell again does not trigger a
            // recalculation.
            if (field == value) return;

            field = value;
            Process();
        }
    }

    /// <summary>
    /// When set, this takes priority over TargetLocation. Process also reads its DrawX and DrawY
    /// each time, so a moving target is followed.
    /// </summary>
    public MapObject Target
    {
        get => field;
        set
        {
            if (field == value) return;

            field = value;
            Process();
        }
    }

    /// <summary>
    /// When false, Process halves the computed direction before it is used.
    /// </summary>
    public bool ExtraDirections;
    /// <summary>
    /// Lets a projectile with no Target end and fire EndAction on arrival. Without it, the
    /// projectile keeps flying until it leaves the view.
    /// </summary>
    public bool Explode;

    public Projectile(GameScene scene, ProjectileType type) : base(scene)
    {
        Type = type;
        // Loop is set and ExtraDirections defaults to true. Factory entries can override
        // ExtraDirections in their initializers.
        Loop = true;
        ExtraDirections = true;
    }

    public override void Process()
    {
        int changeX, changeY;

        if (Target != null)
        {
            changeX = Target.DrawX - Target.ObjectArea.X;
            changeY = Target.DrawY - Target.ObjectArea.Y;
        }
        else
        {
            changeX = (TargetLocation.X - Scene.MapControl.StartX) * GameScene.CellWidth;
            changeY = (TargetLocation.Y - Scene.MapControl.StartY) * GameScene.CellHeight;
        }

        var start = Location;
        // Y is scaled by 48/32 before the direction is taken, for example 64 becomes 96. The end
        // point gets the same scaling, so both points share one space.
        start.Y = Location.Y * 48 / 32;

        var end = new Point(changeX, changeY * 48 / 32);

        // The direction uses the absolute start and end points, before Location is subtracted
        // below.
        var direction = Functions.GetDirection16(start, end);

        changeX -= Location.X;
        changeY -= Location.Y;

        if (!ExtraDirections)
            direction /= 2;

        if (Type == ProjectileType.Corpse)
        {
            if (direction < 7) direction = 7;
            else if (direction > 13) direction = 13;

            direction -= 7;
        }

        Direction = (MirDirection)(1 + direction);

        TimeSpan timeElapsed = Scene.Manager.GameTime - FrameStartTime;

        // Travel time is one millisecond per pixel along the longer axis, with Y scaled by 48/32.
        // For example, an offset of (96, -40) gives max(96, 60), so 96 ms.
        var delay = Math.Max(Math.Abs(changeX), Math.Abs(changeY * 48 / 32)) * TimeSpan.TicksPerMillisecond;

        // Arrival only ends the projectile when there is a Target or Explode is set, and only then
        // is EndAction invoked.
        if (delay <= timeElapsed.Ticks && (Target != null || Explode))
        {
            EndAction?.Invoke();
            Remove();
            return;
        }

        // A zero offset would make the division below divide by zero. The projectile is removed
        // without calling EndAction.
        if (delay == 0)
        {
            Remove();
            return;
        }

        UpdateFrame();

        // Linear interpolation from Location by the elapsed fraction. At 48 of 96 ms with changeX
        // 96, DrawX is Location.X + 48 + ObjectArea.X. Past the delay, the fraction goes above 1
        // and the sprite keeps going along the same line.
        DrawX = Location.X + (int)(changeX * timeElapsed.Ticks / delay) + ObjectArea.X;
        DrawY = Location.Y + (int)(changeY * timeElapsed.Ticks / delay) + ObjectArea.Y;

        // Removed once the sprite rectangle is fully outside the map control's area on any side.
        if (DrawX + ObjectArea.Width < 0 ||
            DrawY + ObjectArea.Height < 0 ||
            DrawX >= Scene.MapControl.Area.Width ||
            DrawY >= Scene.MapControl.Area.Height)
            Remove();
    }

    /// <summary>
    /// Every case starts at the owner's DrawX/DrawY minus its ObjectArea offset, which is the same
    /// expression Process uses for a Target. Cases differ in library, frame range, blending, light
    /// and offset use. Extinguishment and FireWall turn off ExtraDirections, and Corpse relies on
    /// the clamp in Process. Any other type throws ArgumentOutOfRangeException.
    /// </summary>
    public static Projectile CreateProjectile(GameScene scene, MapObject owner, ProjectileType projectileType)
    {
        switch (projectileType)
        {
            case ProjectileType.MagicArrow:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic, 200),
                    Frame = new Frame(10, 6, 10, TimeSpan.FromMilliseconds(50)),
                    Blend = true
                };
            case ProjectileType.MagicArrowSplashNothing:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic, 203),
                    Frame = new Frame(10, 6, 10, TimeSpan.FromMilliseconds(50)),
                    Blend = true
                };
            case ProjectileType.TargetedCloud:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic, 303),
                    Frame = new Frame(0, 3, 10, TimeSpan.FromMilliseconds(50)),
                };
            case ProjectileType.FireBall:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic, 210),
                    Frame = new Frame(10, 4, 10, TimeSpan.FromMilliseconds(50)),
                    Blend = true
                };
            case ProjectileType.Foresight:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 2),
                    Frame = new Frame(87, 3, 10, TimeSpan.FromMilliseconds(50)),
                    UseOffSet = false,
                    Light = 0,
                };
            case ProjectileType.GreatFoxSpirit:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 67),
                    Frame = new Frame(87, 3, 10, TimeSpan.FromMilliseconds(50)),
                    Light = 0,
                };
            case ProjectileType.TemptationOfBlood:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 94),
                    Frame = new Frame(87, 3, 10, TimeSpan.FromMilliseconds(50)),
                    UseOffSet = false,
                    Light = 0,
                };
            case ProjectileType.HallOfIllusion:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 122),
                    Frame = new Frame(89, 1, 10, TimeSpan.FromMilliseconds(50)),
                    UseOffSet = false,
                    Light = 0,
                };
            case ProjectileType.Extinguishment:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 145),
                    Frame = new Frame(1183, 6, 10, TimeSpan.FromMilliseconds(50)),
                    Blend = true,
                    ExtraDirections = false,
                };
            case ProjectileType.FireWall:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 161),
                    Frame = new Frame(350, 6, 10, TimeSpan.FromMilliseconds(50)),
                    ExtraDirections = false,
                    UseOffSet = false,
                    Light = 0,
                };
            case ProjectileType.SoulOrb:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 169),
                    Frame = new Frame(86, 4, 10, TimeSpan.FromMilliseconds(50)),
                    UseOffSet = false,
                    Light = 0,
                };
            case ProjectileType.SoulOrbReturn:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 170),
                    Frame = new Frame(86, 4, 10, TimeSpan.FromMilliseconds(50)),
                    UseOffSet = false,
                    Light = 0,
                };
            case ProjectileType.Corpse:
                return new Projectile(scene, projectileType)
                {
                    Location = new Point(owner.DrawX - owner.ObjectArea.X, owner.DrawY - owner.ObjectArea.Y),
                    Library = scene.Envir.GetLibrary(DXImageFile.Magic2, 185),
                    Frame = new Frame(130, 10, 10, TimeSpan.FromMilliseconds(50)),
                    Blend = true,
                };
            default:
                throw new ArgumentOutOfRangeException(nameof(projectileType), projectileType, null);
        }
    }
}
