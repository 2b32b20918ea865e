/*
 * Draws a stationary spell effect on the map, such as fogs, whirlwinds and placed objects. It is
 * built from an ObjectSpell message. Load copies the message's identity and position, then
 * UpdateLibraries picks the image library, the standing frame range and the blending for the
 * spell's image. After that, the object enters a standing action. SetAnimation maps only the
 * standing action to a frame, CalculateArea sizes the object from that frame's image, and
 * BeginDraw renders the texture at DrawX/DrawY with optional alpha blending.
 */
using DXLibrary;
using DXLibrary.Envir;
using Game.Scenes;
using Shared;
using Shared.Enums;
using Shared.Helpers;
using Shared.Network.Server;
using SlimDX;
using SlimDX.Direct3D9;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Game.Models;

public class SpellObject : MapObject
{
    /// <summary>
    /// Only a NapalmBomb blocks, and only while Scene.Envir.Launched is false.
    /// </summary>
    public override bool Blocking => Image == SpellImage.NapalmBomb && !Scene.Envir.Launched;

    public DXImageLibrary Library;

    /// <summary>
    /// Filled by UpdateLibraries with at most a Standing entry. It is cleared on each call, so an
    /// image with no case leaves it empty.
    /// </summary>
    public readonly Dictionary<MirAnimation, Frame> Frames = [];

    public SpellImage Image { get; set; }

    /// <summary>
    /// Each image case may set one of these, and BeginDraw passes BlendRate to the graphics blend
    /// when Blend is true.
    /// </summary>
    public bool Blend = true;
    public float BlendRate = 1F;

    public SpellObject(GameScene scene) : base(scene)
    {

    }

    public void Load(ObjectSpell p)
    {
        Id = p.Id;
        MapInfo = p.MapInfo;
        Location = p.Location;
        // FinalLocation matches Location at load, so the standing action is placed at the received
        // cell.
        FinalLocation = Location;
        Direction = p.Direction;
        Image = p.Image;

        UpdateLibraries();

        SetAction(new ActionInformation
        {
            Action = MirAction.Standing,
            MapInfo = MapInfo,
            Location = FinalLocation,
            Direction = Direction
        });

        // Moves the animation start back by a random amount below the frame cycle's total delay.
        // Each object then begins at a different point in its loop. With a zero total delay,
        // NextInt64(0) returns 0 and nothing shifts.
        FrameStartTime -= TimeSpan.FromTicks(Random.Shared.NextInt64(CurrentFrame.TotalDelay.Ticks));
    }

    public void UpdateLibraries()
    {
        Frames.Clear();
        // Images without a case leave Frames empty, so SetAnimation falls back to Frame.Empty and
        // BeginDraw finds no usable area.
        switch (Image)
        {
            case SpellImage.RedFog:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic, 208);
                Frames[MirAnimation.Standing] = new Frame(10, 6, 0, TimeSpan.FromMilliseconds(100));
                BlendRate = 0.6F;
                break;
            case SpellImage.ChillFog:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic, 311);
                Frames[MirAnimation.Standing] = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100));
                BlendRate = 0.5F;
                break;
            case SpellImage.SnakeWhirlWind:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic, 407);
                Frames[MirAnimation.Standing] = new Frame(20, 8, 0, TimeSpan.FromMilliseconds(100));
                BlendRate = 0.6F;
                break;
            case SpellImage.FuryWhirlWind:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic, 321);
                Frames[MirAnimation.Standing] = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(100));
                BlendRate = 0.5F;
                break;
            case SpellImage.NapalmBomb:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic, 311);
                Frames[MirAnimation.Standing] = new Frame(17, 2, 0, TimeSpan.FromMilliseconds(500));
                BlendRate = 0.25F;
                break;
            case SpellImage.Invisibility:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic2, 73);
                Frames[MirAnimation.Standing] = new Frame(420, 1, 1, TimeSpan.FromMilliseconds(500));
                Blend = false;
                break;
            case SpellImage.VampireShot:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic2, 124);
                Frames[MirAnimation.Standing] = new Frame(29, 1, 0, TimeSpan.FromMilliseconds(500));
                Blend = false;
                break;
            case SpellImage.CatTree:
            case SpellImage.SplitTree:
            case SpellImage.SummonTree:
            case SpellImage.BurnTree:
            case SpellImage.DuGlobe:
                Library = Scene.Envir.GetLibrary(DXImageFile.Effect, 0);
                // The five images share one library, and each uses a single frame indexed from its
                // enum value. An image whose value is 8 uses frame 64, and each following value
                // uses the next frame.
                Frames[MirAnimation.Standing] = new Frame(64 + (int)Image - 8, 1, 0, TimeSpan.FromMilliseconds(1000));
                Blend = false;
                break;
            case SpellImage.SoulFireField:
                Library = Scene.Envir.GetLibrary(DXImageFile.Magic2, 247);
                Frames[MirAnimation.Standing] = new Frame(640, 1, 1, TimeSpan.FromMilliseconds(500));
                Blend = false;
                break;
        }

        // Marks the cached area as stale, so it is recomputed from the newly chosen library and
        // frame.
        AreaValid = false;
    }

    protected override void CalculateArea()
    {
        base.CalculateArea();

        // The object's area is the image rectangle of the current render frame. When that
        // rectangle is empty, ObjectArea stays Rectangle.Empty.
        Rectangle area = DXImageLibrary.GetArea(Library, RenderFrameIndex, true);

        var objectArea = Rectangle.Empty;

        if (!area.IsEmpty)
        {
            objectArea = area;
        }

        ObjectArea = objectArea;
    }

    protected override void SetAnimation()
    {
        MirAnimation animation = MirAnimation.None;

        // Any action other than Standing yields MirAnimation.None, which maps to Frame.Empty.
        if (CurrentAction.Action == MirAction.Standing)
            animation = MirAnimation.Standing;

        if (animation == MirAnimation.None || !Frames.TryGetValue(animation, out CurrentFrame))
            CurrentFrame = Frame.Empty;

        CurrentAnimation = animation;
    }

    public override void BeginDraw(bool blend = false)
    {
        // Draws nothing if the area is empty, there is no library, or the frame's image or texture
        // cannot be fetched.
        if (ObjectArea.Size == Size.Empty || Library == null ||
            !Library.TryGetImage(RenderFrameIndex, out DXImage image) ||
            !image.TryGetTexture(out DXTexture texture)) return;

        if (Blend) Manager.Graphics.SetBlend(true, BlendRate);

        Manager.Graphics.Sprite.Transform = Matrix.Translation(DrawX, DrawY, 0);
        Manager.Graphics.Sprite.Draw(texture, Color.White);

        // Blending is switched off again after the draw, so later sprites are not drawn with this
        // object's blend rate.
        if (Blend) Manager.Graphics.SetBlend(false);
    }

    public override bool MouseOver(int x, int y)
    {
        // Spell objects are never reported under the mouse.
        return false;
    }
}
