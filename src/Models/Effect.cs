/*
 * Animates and draws one timed sprite effect on the game map, either fixed to a map cell or
 * following a MapObject owner. Construction registers the effect in the scene's
 * MapControl.Effects, and CreateEffect fills in the image library, Frame timing and blend options
 * for each EffectType. On each tick Process calls UpdateFrame, which turns elapsed game time into
 * FrameIndex and RenderFrameIndex and ends non-looping effects, then works out DrawX and DrawY
 * from the owner or from the map cell. ObjectArea is measured lazily from the library image at
 * RenderFrameIndex and measured again after each frame change. BeginDraw uses ObjectArea together
 * with DrawX and DrawY to place the texture.
 */
using System;
using System.Drawing;
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Scenes;
using Shared;
using Shared.Enums;
using MapInfo = Shared.DbModels.MapInfo;

namespace Game.Models;

/// <summary>
/// Holds the timing, placement and drawing state of one effect. The fields are public so that
/// CreateEffect's object initializers and other callers can set them after construction.
/// </summary>
public class Effect
{
    /// <summary>
    /// Supplies the map control, game clock, graphics device, settings and user that every method
    /// here reads. It is assigned once in the constructor and cannot be replaced.
    /// </summary>
    public GameScene Scene { get; }
    /// <summary>
    /// The EffectType given to the constructor. CreateEffect passes the same value it switches on,
    /// so Type matches the library and frames chosen there.
    /// </summary>
    public EffectType Type { get; }

    /// <summary>
    /// When true, BeginDraw wraps the sprite draw in SetBlend(true, BlendRate) and switches
    /// blending off again afterwards.
    /// </summary>
    public bool Blend;
    public Color LightColour = Color.White;
    /// <summary>
    /// Light value carried with the effect. The constructor sets it to 5, and object initializers
    /// run after the constructor body, so they can override it.
    /// </summary>
    public int Light;
    /// <summary>
    /// A looping effect wraps its elapsed time by the sequence's total delay. UpdateFrame therefore
    /// never reaches its end check, and the effect stays registered until Remove is called.
    /// </summary>
    public bool Loop;
    /// <summary>
    /// Blend factor passed to SetBlend while Blend is on. It defaults to 1.0, and the ShieldEffect
    /// and CircleEffect21 types lower it to 0.65.
    /// </summary>
    public float BlendRate = 1.0f;

    public MapInfo MapInfo;

    /// <summary>
    /// Map cell of an unowned effect. Process converts it to screen pixels relative to
    /// MapControl.StartX and StartY, and ignores it while Owner is set.
    /// </summary>
    public Point Location;
    /// <summary>
    /// Backing field for Owner. Change it only through the property, so that the effect is moved
    /// between the owners' Effects lists and its position is recomputed.
    /// </summary>
    private MapObject _owner;

    /// <summary>
    /// Timing and image-index layout of the animation. It stays Frame.Empty until CreateEffect or a
    /// caller assigns one. UpdateFrame reads its TotalDelay, Start, OffSet and GetFrame.
    /// </summary>
    public Frame Frame = Frame.Empty;
    /// <summary>
    /// Image library that RenderFrameIndex points into. BeginDraw draws nothing while it is null.
    /// </summary>
    public DXImageLibrary Library;

    /// <summary>
    /// Chooses a block of images through the term ((int)Direction - 1) * Frame.OffSet. When OffSet
    /// is zero, the direction has no effect on the image index.
    /// </summary>
    public MirDirection Direction;
    /// <summary>
    /// Position within the current animation sequence, as returned by Frame.GetFrame. The setter
    /// reacts only when the value actually changes.
    /// </summary>
    public int FrameIndex { 
        get => _frameIndex;
        set
        {
            // Assigning an equal value returns without side effects. A tick that stays on the same
            // frame therefore neither dirties the map nor drops the cached area.
            if (_frameIndex != value)
            {
                _frameIndex = value;
                // Runs after the new value is stored, so overrides of OnFrameIndexChanged already
                // see the updated index.
                OnFrameIndexChanged();
            }
        }
    }
    /// <summary>
    /// Game time at which the first frame begins. The constructor sets it to the current game time.
    /// An initializer can push it later to delay the effect, as Teleport1 and GrandHealing do by
    /// 400 ms.
    /// </summary>
    public DateTime FrameStartTime;
    /// <summary>
    /// Absolute image index in Library, equal to FrameIndex plus Frame.Start plus the direction
    /// block. CalculateArea measures this index and BeginDraw draws it.
    /// </summary>
    public int RenderFrameIndex;

    /// <summary>
    /// Screen position in pixels where BeginDraw places the sprite. Every call to Process
    /// recomputes it.
    /// </summary>
    public int DrawX;
    public int DrawY;
    /// <summary>
    /// Passed to DXImageLibrary.GetArea when the image area is measured; it is true by default.
    /// </summary>
    public bool UseOffSet = true;

    /// <summary>
    /// Assigning an owner makes the effect follow that object's draw position instead of Location.
    /// Assigning null switches the effect back to Location.
    /// </summary>
    public MapObject Owner
    {
        get => _owner;
        set
        {
            // Assigning the current owner again does nothing, which keeps the effect from being
            // added twice to the same Effects list.
            if (_owner == value) return;

            // The previous owner is kept so that OnOwnerChanged can take the effect out of its
            // list after the field already points at the new owner.
            var oldValue = _owner;
            _owner = value;
            OnOwnerChanged(oldValue);
        }
    }
    private int _frameIndex;

    /// <summary>
    /// Image bounds for the current render frame, relative to the draw point. It is measured on the
    /// first read after the cache has been invalidated.
    /// </summary>
    public Rectangle ObjectArea
    {
        get
        {
            // OnFrameIndexChanged clears AreaValid, so the cached rectangle is reused until the
            // frame changes.
            if (AreaValid) return _objectArea;
            CalculateArea();
            return _objectArea;
        }
        // The setter stores the rectangle without touching AreaValid, so CalculateArea sets the
        // flag itself.
        set => _objectArea = value;
    }
    private Rectangle _objectArea;
    /// <summary>
    /// False until CalculateArea has run, so the first read of ObjectArea always measures the
    /// image.
    /// </summary>
    public bool AreaValid;

    /// <summary>
    /// Callback that runs once, just before a non-looping effect removes itself in UpdateFrame. The
    /// effect is still registered while the callback runs.
    /// </summary>
    public Action EndAction { get; set; }

    /// <summary>
    /// The default type parameter allows an effect to be constructed without a type. CreateEffect
    /// always passes one.
    /// </summary>
    public Effect(GameScene scene, EffectType type = default)
    {
        Scene = scene;
        Type = type;

        // Registration happens here, so constructing an effect is enough to add it to
        // MapControl.Effects. Remove is the matching step that takes it out.
        Scene.MapControl.Effects.Add(this);

        // Object initializers in CreateEffect run after this line, so a FrameStartTime set there
        // replaces this value.
        FrameStartTime = Scene.Manager.GameTime;

        Light = 5;
    }

    /// <summary>
    /// Per-tick update. The frame must be advanced before the position is computed, because DrawX
    /// and DrawY read ObjectArea, and ObjectArea depends on the new RenderFrameIndex.
    /// </summary>
    public virtual void Process()
    {
        UpdateFrame();

        // Owned effects follow the owner's sprite; unowned effects are placed from their map cell.
        if (Owner != null)
        {
            // Removes the owner's own area offset to get its anchor point, then adds this effect's
            // offset. Example: an owner DrawX of 300, an owner area X of -20 and an own area X of
            // -40 give 300 + 20 - 40 = 280.
            DrawX = Owner.DrawX - Owner.ObjectArea.X + ObjectArea.X;
            DrawY = Owner.DrawY - Owner.ObjectArea.Y + ObjectArea.Y;
        }
        else
        {
            // Converts the cell distance from the view's start column into pixels, then adds the
            // image offset. An effect five cells right of StartX lands 5 * CellWidth pixels in,
            // before the offset is added.
            DrawX = (Location.X - Scene.MapControl.StartX) * GameScene.CellWidth + ObjectArea.X;
            DrawY = (Location.Y - Scene.MapControl.StartY) * GameScene.CellHeight + ObjectArea.Y;
            // Subtracts the user's movement offset in pixels. Every unowned effect receives the
            // same amount of shift in a given tick.
            DrawX -= Scene.User.MovementX;
            DrawY -= Scene.User.MovementY;
        }
    }

    /// <summary>
    /// Converts elapsed game time into frame indices, and ends non-looping effects whose sequence
    /// has run out. Subclasses can override it, and Process calls it first.
    /// </summary>
    protected virtual void UpdateFrame()
    {
        // This span is negative before FrameStartTime is reached. BeginDraw skips drawing during
        // that window.
        var frameTime = (Scene.Manager.GameTime - FrameStartTime);
        // Loop requires a nonzero total delay, because its tick count is the divisor in the
        // remainder below.
        long totalTime = Frame.TotalDelay.Ticks;
        if (Loop)
        {
            // Wraps the elapsed time into one cycle. Example: with a TotalDelay of 2,000 ms, 4,500
            // ms elapsed becomes 500 ms. The result always stays below TotalDelay, so the end
            // check below never fires while Loop is set.
            frameTime = TimeSpan.FromTicks(frameTime.Ticks % totalTime);
        }
        // A non-looping effect ends on the first tick at or past the full sequence length, not at
        // the exact moment it runs out.
        if (frameTime >= Frame.TotalDelay)
        {
            // The callback runs before removal, while the effect is still in MapControl.Effects
            // and in its owner's list.
            EndAction?.Invoke();
            // Execution continues after removal, so the frame fields are still updated on this
            // final tick.
            Remove();
        }

        // Assigning FrameIndex can fire OnFrameIndexChanged, which only invalidates the area. The
        // area is measured later, on demand, after RenderFrameIndex has been set on the next line.
        FrameIndex = Frame.GetFrame(frameTime);
        // Example: FrameIndex 2, Frame.Start 200, OffSet 8 and (int)Direction 3 give 2 + 200 + 2 *
        // 8 = 218. A Direction of zero, the enum default, subtracts one OffSet instead.
        RenderFrameIndex = FrameIndex + Frame.Start + ((int)Direction - 1) * Frame.OffSet;
    }

    /// <summary>
    /// Measures the current render image in Library and caches the result in ObjectArea. Subclasses
    /// may override it to supply their own area.
    /// </summary>
    protected virtual void CalculateArea()
    {
        // Clears the cached rectangle first, so a failed measurement leaves Rectangle.Empty rather
        // than the previous frame's bounds.
        ObjectArea = Rectangle.Empty;

        // Marked valid before the measurement, so any read of ObjectArea returns whatever this
        // method stores, without measuring again.
        AreaValid = true;
        Rectangle area;

        // GetArea receives the library, the absolute image index and UseOffSet. An empty result
        // means there is no usable image, and BeginDraw then treats the effect as having nothing
        // to draw.
        var libArea = DXImageLibrary.GetArea(Library, RenderFrameIndex, UseOffSet);
        area = Rectangle.Empty;
        if (!libArea.IsEmpty)
        {
            area = libArea;
        }

        // Stored through the setter, which leaves AreaValid exactly as it was set above.
        ObjectArea = area;
    }

    /// <summary>
    /// Hook for subclasses. The base version marks the map control dirty and drops the cached area,
    /// so the next read of ObjectArea measures the new frame.
    /// </summary>
    protected virtual void OnFrameIndexChanged()
    {
        // Called only when the frame actually changes, because the FrameIndex setter filters out
        // equal values.
        Scene.MapControl.DirtyArea();
        AreaValid = false;
    }

    /// <summary>
    /// Moves the effect between the owners' Effects lists and recomputes its position immediately.
    /// </summary>
    private void OnOwnerChanged(MapObject oldValue = null)
    {
        // The null-conditional calls cover both attaching from no owner and detaching to no owner.
        oldValue?.Effects.Remove(this);

        Owner?.Effects.Add(this);

        // Calling Process here makes DrawX and DrawY reflect the new owner, or Location after
        // detaching, without waiting for the next tick. It also advances the frame, and can end
        // and remove the effect if its time has already run out.
        Process();
    }

    /// <summary>
    /// Draws the current image at DrawX and DrawY. Each check returns early before any graphics
    /// state is changed, so blending is only switched on once a texture is available.
    /// </summary>
    public virtual void BeginDraw()
    {
        // This setting skips only drawing; Process and UpdateFrame do not read it.
        if (!Scene.Envir.Settings.DrawEffects) return;

        // Effects with a delayed FrameStartTime stay invisible until the game clock reaches that
        // time.
        if (Scene.Manager.GameTime < FrameStartTime)
        {
            return;
        }

        // Reading ObjectArea here can trigger CalculateArea. An empty size means the library
        // returned no area for this index.
        if (ObjectArea.Size == Size.Empty || Library == null)
            return;

        // A missing image or texture skips the draw for this call only; the next call tries again.
        if (!Library.TryGetImage(RenderFrameIndex, out DXImage image))
            return;

        if (!image.TryGetTexture(out var texture))
            return;

        // The blend state is switched only for blended effects, and it is restored right after
        // their single draw.
        if (Blend)
        {
            Scene.Manager.Graphics.SetBlend(true, BlendRate);
        }

        // A pure translation places the sprite's origin at DrawX, DrawY. Process has already added
        // ObjectArea's offset into those values.
        Scene.Manager.Graphics.Sprite.Transform = SlimDX.Matrix.Translation(DrawX, DrawY, 0);
        // A white tint draws the texture in its own colours.
        Scene.Manager.Graphics.Sprite.Draw(texture, Color.White);

        if (Blend)
        {
            // Switches blending off again so that sprites drawn afterwards in the same pass do not
            // take on this effect's blend.
            Scene.Manager.Graphics.SetBlend(false);
        }
    }

    /// <summary>
    /// Unregisters the effect from the map control and from its owner's list. UpdateFrame calls it
    /// at the end of a non-looping sequence; looping effects reach it only through an explicit
    /// call.
    /// </summary>
    public void Remove()
    {
        Scene.MapControl.Effects.Remove(this);
        // The null-conditional call handles unowned effects, which sit only in MapControl.Effects.
        Owner?.Effects.Remove(this);
    }

    /// <summary>
    /// Factory that maps each EffectType to a configured Effect. The constructor has already
    /// registered the effect before the initializer sets its Library, Frame and flags.
    /// </summary>
    public static Effect CreateEffect(GameScene scene, EffectType effectType)
    {
        // Each case loads its library with scene.Envir.GetLibrary from the ItemEffect,
        // ShieldEffect or GeneralEffect image file, and builds Frame from three integers and a
        // per-frame TimeSpan. Loop is set for CircleEffect28, CircleEffect69, FireWall and
        // CircleEffect99, while Teleport3 and CircleEffect142 draw unblended. CircleEffect picks
        // 0, 10 or 20 as its first Frame argument, and CircleEffectRandom picks 490, 510, 530, 550
        // or 570 through Random.Shared.Next(5) * 20 + 490. Any type without a case throws
        // ArgumentOutOfRangeException.
        return effectType switch
        {

            EffectType.SpellEffect => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 1), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },

            EffectType.ElementalShield => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 1), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },

            EffectType.MagicShieldUp => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ShieldEffect, 0), Frame = new Frame(0, 3, 8, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.MagicShield => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ShieldEffect, 1), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CompanionShield => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ShieldEffect, 4), Frame = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.HealingRectangle => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 101), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.PetChangeRectangle => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 102), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.BuildRectangle => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 103), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect1 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 105), Frame = new Frame(0, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect2 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 105), Frame = new Frame(10, 6, 20, TimeSpan.FromMilliseconds(120)), Blend = true },
            EffectType.CircleEffect3 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 105), Frame = new Frame(180, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect4 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 106), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect5 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 106), Frame = new Frame(20, 18, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.ElecRectangle => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 107), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect6 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 108), Frame = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect7 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 109), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect8 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 110), Frame = new Frame(0, 15, 20, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect9 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 111), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect10 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 112), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },

            EffectType.ArcherShield => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 200), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.ArcherShieldBroke => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 200), Frame = new Frame(170, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.ArcherShieldWork => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 201), Frame = new Frame(0, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect11 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 202), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect12 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 202), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect13 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 204), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.ShieldEffect => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 204), Frame = new Frame(10, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true, BlendRate = 0.65f },
            EffectType.CircleEffect14 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 203), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect15 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 203), Frame = new Frame(170, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect16 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 205), Frame = new Frame(0, 3, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect17 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 205), Frame = new Frame(10, 5, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect18 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 206), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect19 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 206), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect20 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 207), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect21 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 207), Frame = new Frame(10, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true, BlendRate = 0.65f },
            EffectType.CircleEffect22 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 208), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect23 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 209), Frame = new Frame(0, 6, 20, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect24 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 210), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect25 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 210), Frame = new Frame(170, 8, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect26 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 211), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect27 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 212), Frame = new Frame(0, 9, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect28 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 212), Frame = new Frame(9, 3, 0, TimeSpan.FromMilliseconds(300)), Blend = true, Loop = true },
            EffectType.CircleEffect29 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 212), Frame = new Frame(12, 3, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect30 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 213), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect31 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 213), Frame = new Frame(10, 16, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect32 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 214), Frame = new Frame(0, 7, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect33 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 214), Frame = new Frame(20, 20, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect34 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 214), Frame = new Frame(50, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect35 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 215), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect36 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 215), Frame = new Frame(10, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect37 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 216), Frame = new Frame(0, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect38 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 216), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect39 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 217), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect40 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 217), Frame = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect41 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 217), Frame = new Frame(40, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect42 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 218), Frame = new Frame(0, 23, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect43 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 219), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect44 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 219), Frame = new Frame(10, 30, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect45 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 220), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect46 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 220), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(150)), Blend = true },
            EffectType.CircleEffect47 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 220), Frame = new Frame(20, 30, 0, TimeSpan.FromMilliseconds(100)), Blend = true },

            EffectType.CircleEffect48 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 300), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect49 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 300), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect50 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 302), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect51 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 302), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect52 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 303), Frame = new Frame(160, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect53 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 304), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect54 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 305), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect55 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 306), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect56 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 307), Frame = new Frame(0, 15, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect57 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 308), Frame = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect58 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 308), Frame = new Frame(30, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect59 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 309), Frame = new Frame(0, 15, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect60 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 310), Frame = new Frame(0, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect61 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 311), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect62 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 312), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect63 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 312), Frame = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect64 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 313), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect65 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 313), Frame = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect66 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 314), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect67 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 315), Frame = new Frame(0, 15, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect68 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 316), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect69 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 317), Frame = new Frame(30, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true, Loop = true },
            EffectType.CircleEffect70 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 317), Frame = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect71 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 319), Frame = new Frame(0, 24, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect72 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 320), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },

            EffectType.CircleEffect => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 10000), Frame = new Frame(Random.Shared.Next(3) * 10, 5, 0, TimeSpan.FromMilliseconds(100)), Blend = true},


            EffectType.BaseEffect => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 3), Frame = new Frame(200, 4, 8, TimeSpan.FromMilliseconds(100)), Blend = true },

            EffectType.Teleport1 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 12), Frame = new Frame(420, 6, 10, TimeSpan.FromMilliseconds(100)), FrameStartTime = scene.Manager.GameTime.AddMilliseconds(400), Blend = true },
            EffectType.ChangemapTwo => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 52), Frame = new Frame(340, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.LevelUp => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 65), Frame = new Frame(340, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect73 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 71), Frame = new Frame(4, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect74 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 74), Frame = new Frame(350, 6, 20, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect75 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 74), Frame = new Frame(340, 9, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.RisingWind => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 93), Frame = new Frame(350, 7, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect76 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 90), Frame = new Frame(340, 5, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.Mon => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 92), Frame = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.TrapOctagon => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 101), Frame = new Frame(100, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect77 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 117), Frame = new Frame(350, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.Teleport2 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 124), Frame = new Frame(360, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect79 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 138), Frame = new Frame(420, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.Teleport3 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 137), Frame = new Frame(50, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = false },
            EffectType.CircleEffect80 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 139), Frame = new Frame(350, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect81 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 140), Frame = new Frame(350, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect82 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 141), Frame = new Frame(350, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect83 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 142), Frame = new Frame(350, 15, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect84 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 151), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect85 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 151), Frame = new Frame(520, 5, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect86 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 152), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect87 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 152), Frame = new Frame(610, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect88 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 152), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect89 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 153), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect90 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 153), Frame = new Frame(520, 20, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect91 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 155), Frame = new Frame(430, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect92 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 156), Frame = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect93 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 157), Frame = new Frame(540, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect94 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 157), Frame = new Frame(430, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect95 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 157), Frame = new Frame(520, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect96 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 154), Frame = new Frame(500, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect97 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 161), Frame = new Frame(430, 2, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.FireWall => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 164), Frame = new Frame(50, 4, 0, TimeSpan.FromMilliseconds(500)), Blend = true, Loop = true },
            EffectType.CircleEffect98 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 164), Frame = new Frame(60, 26, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.ElectricShock => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 164), Frame = new Frame(90, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect99 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 165), Frame = new Frame(50, 4, 0, TimeSpan.FromMilliseconds(500)), Blend = true, Loop = true },
            EffectType.CircleEffect100 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 165), Frame = new Frame(60, 26, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect101 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 165), Frame = new Frame(90, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect102 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 166), Frame = new Frame(740, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect103 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 166), Frame = new Frame(820, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect104 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 166), Frame = new Frame(420, 20, 20, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect105 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 176), Frame = new Frame(50, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect106 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 173), Frame = new Frame(350, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect107 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 173), Frame = new Frame(340, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect108 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 174), Frame = new Frame(370, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect109 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 174), Frame = new Frame(360, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect110 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 174), Frame = new Frame(340, 9, 0, TimeSpan.FromMilliseconds(80)), Blend = true },
            EffectType.CircleEffect111 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 174), Frame = new Frame(350, 10, 0, TimeSpan.FromMilliseconds(80)), Blend = true },
            EffectType.CircleEffect112 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 175), Frame = new Frame(500, 10, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect113 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 175), Frame = new Frame(510, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect114 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 178), Frame = new Frame(470, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect115 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 178), Frame = new Frame(450, 20, 0, TimeSpan.FromMilliseconds(80)), Blend = true },
            EffectType.CircleEffectRandom => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 178), Frame = new Frame(Random.Shared.Next(5) * 20 + 490, 20, 0, TimeSpan.FromMilliseconds(80)), Blend = true },

            EffectType.CircleExplosion => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 190), Frame = new Frame(350, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect118 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 190), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect119 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 190), Frame = new Frame(510, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect120 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 191), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect121 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 191), Frame = new Frame(510, 21, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect122 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 192), Frame = new Frame(430, 7, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect123 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 192), Frame = new Frame(440, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect124 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 193), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect125 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 193), Frame = new Frame(510, 21, 0, TimeSpan.FromMilliseconds(60)), Blend = true },
            EffectType.CircleEffect126 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 195), Frame = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect127 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 195), Frame = new Frame(510, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect128 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 196), Frame = new Frame(510, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect129 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 197), Frame = new Frame(430, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect130 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 198), Frame = new Frame(430, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect131 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 199), Frame = new Frame(430, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect132 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 200), Frame = new Frame(510, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect133 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 200), Frame = new Frame(520, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect134 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(640, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.Shield => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(720, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect135 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(740, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.PullingWater => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(820, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.WindControl => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(900, 4, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect136 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(900, 4, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect137 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(980, 4, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect138 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 201), Frame = new Frame(980, 24, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect139 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 185), Frame = new Frame(90, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect140 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 185), Frame = new Frame(60, 22, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect141 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 185), Frame = new Frame(200, 20, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect142 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 211), Frame = new Frame(690, 8, 0, TimeSpan.FromMilliseconds(100)), Blend = false },
            EffectType.CircleEffect143 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 212), Frame = new Frame(430, 7, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect144 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 212), Frame = new Frame(420, 6, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect145 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 212), Frame = new Frame(440, 6, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect146 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 212), Frame = new Frame(520, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect147 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 213), Frame = new Frame(420, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect148 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 214), Frame = new Frame(840, 7, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect149 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 214), Frame = new Frame(930, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.CircleEffect150 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 215), Frame = new Frame(500, 8, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.GrandHealing => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 243), Frame = new Frame(480, 5, 10, TimeSpan.FromMilliseconds(100)), FrameStartTime = scene.Manager.GameTime.AddMilliseconds(400), Blend = true },
            EffectType.CircleEffects1 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.GeneralEffect, 245), Frame = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100)), Blend = true },

            EffectType.SkillEffect1 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 400), Frame = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect2 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 401), Frame = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(50)), Blend = true },
            EffectType.SkillEffect3 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 401), Frame = new Frame(90, 6, 10, TimeSpan.FromMilliseconds(50)), Blend = true },
            EffectType.SkillEffect4 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 402), Frame = new Frame(0, 5, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.BindingShot => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 404), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect5 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 405), Frame = new Frame(0, 5, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect6 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 406), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect7 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 407), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect8 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 407), Frame = new Frame(20, 8, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect9 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 408), Frame = new Frame(0, 9, 10, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect10 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 409), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect11 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 410), Frame = new Frame(0, 9, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect12 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 410), Frame = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect13 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 411), Frame = new Frame(0, 16, 0, TimeSpan.FromMilliseconds(80)), Blend = true },
            EffectType.SkillEffect14 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 412), Frame = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(80)), Blend = true },
            EffectType.SkillEffect15 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 412), Frame = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(80)), Blend = true },
            EffectType.SkillEffect16 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 413), Frame = new Frame(0, 18, 0, TimeSpan.FromMilliseconds(100)), Blend = true },
            EffectType.SkillEffect17 => new Effect(scene, effectType) { Library = scene.Envir.GetLibrary(DXImageFile.ItemEffect, 414), Frame = new Frame(8, 6, 20, TimeSpan.FromMilliseconds(100)), Blend = true },
            _ => throw new ArgumentOutOfRangeException(nameof(effectType), effectType, null)
        };
    }
}
