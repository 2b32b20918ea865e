/*
 * Turns a server NPC packet into a drawable, clickable map object. Load takes the map, position,
 * name and image from the respawn record when it names both a map and an NPC. Otherwise it looks
 * up the spawn's map and NPC ids, and it removes the object from the map if neither source
 * resolves. The image number selects the body library and a frame table, which SetAnimation draws
 * from. The body image's bounds then drive drawing, the optional overlay and pixel-accurate mouse
 * hit tests.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Scenes;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network.Server;
using System.Drawing;

namespace Game.Models;

public class NPCObject : MapObject
{
    /// <summary>
    /// Set by UpdateLibrariesForImage; while it is null, drawing, the overlay and mouse hits all do
    /// nothing.
    /// </summary>
    public DXImageLibrary BodyLibrary;

    public NPCRespawnInfo? NPCRespawnInfo { get; set; }

    /// <summary>
    /// NPC definition resolved from the spawn data when no respawn info is available.
    /// </summary>
    private NPCInfo? _spawnNpcInfo;

    /// <summary>
    /// Image number kept after Load so BeginDraw can decide whether to draw the static overlay.
    /// </summary>
    private int _displayImage;

    public override bool Blocking => true;

    /// <summary>
    /// Prefer definition from <see cref="NPCRespawnInfo"/>; otherwise the one resolved from the spawn data.
    /// </summary>
    public NPCInfo? NPCInfo => NPCRespawnInfo?.NPC ?? _spawnNpcInfo;

    public NPCObject(GameScene scene) : base(scene)
    {
        NameColour = Color.LimeGreen;
        Light = 10;
    }


    /// <summary>
    /// Per-animation frame table, cleared and refilled for each image; it only ever holds Standing
    /// and possibly Attack.
    /// </summary>
    public Dictionary<MirAnimation, Frame> Frames = new();

    public void Load(ObjectNPC info)
    {
        Id = info.Id;

        // The respawn record is used only when both its map and its NPC are set; otherwise the
        // spawn ids are looked up below.
        var rs = info.NPCRespawnInfo;
        if (rs?.Map != null && rs.NPC != null)
        {
            NPCRespawnInfo = rs;
            MapInfo = rs.Map;
            var npcInfo = rs.NPC;

            Location = new Point(rs.X, rs.Y);
            FinalLocation = Location;
            // Next(3) yields 0 to 2, so the starting direction is enum value 1, 2 or 3.
            Direction = (MirDirection)(1 + Random.Shared.Next(3));
            Name = string.IsNullOrWhiteSpace(rs.NPCName)
                ? Scene.Envir.Language.GetName(npcInfo)
                : rs.NPCName;
            _displayImage = rs.Image;

            UpdateLibrariesForImage(rs.Image);
        }
        else if (info.Spawn != null)
        {
            var map = Scene.Envir.Context.FindObject<MapInfo>(info.Spawn.MapId);
            var npcInfo = Scene.Envir.Context.FindObject<NPCInfo>(info.Spawn.NPCInfoId);

            if (map == null || npcInfo == null)
            {
                Scene.Envir.LogService.AddLog($"ObjectNPC skipped: map/npc script missing for respawn {info.Spawn.RespawnId} (sync SystemData.bin to client Data folder).");
                // Removing itself here means the object never gets an action, frames or map
                // registration.
                MapControl.Objects.Remove(this);
                return;
            }

            NPCRespawnInfo = rs;
            _spawnNpcInfo = npcInfo;
            MapInfo = map;
            Location = new Point(info.Spawn.X, info.Spawn.Y);
            FinalLocation = Location;
            Direction = (MirDirection)(1 + Random.Shared.Next(3));
            Name = string.IsNullOrWhiteSpace(info.Spawn.NPCName)
                ? Scene.Envir.Language.GetName(npcInfo)
                : info.Spawn.NPCName;
            _displayImage = info.Spawn.Image;

            UpdateLibrariesForImage(info.Spawn.Image);
        }
        else
        {
            MapControl.Objects.Remove(this);
            return;
        }

        // SetAction must come after UpdateLibrariesForImage, because it resolves CurrentFrame from
        // the Frames table just filled.
        SetAction(new ActionInformation
        {
            Action = MirAction.Standing,
            MapInfo = MapInfo,
            Location = FinalLocation,
            Direction = Direction
        });
        // Moves the frame start back by a random amount below one full cycle, so NPCs loaded
        // together do not animate in lockstep.
        FrameStartTime -= TimeSpan.FromTicks(Random.Shared.NextInt64(CurrentFrame.TotalDelay.Ticks));

        UpdateMaps();
    }

    /// <summary>
    /// Repoints BodyLibrary and rebuilds Frames for the given image number; unlisted numbers fall
    /// to the default table, which includes an Attack animation.
    /// </summary>
    private void UpdateLibrariesForImage(int image)
    {
        BodyLibrary = Scene.Envir.GetLibrary(DXImageFile.NPC1, image, MirGender.None);

        Frames.Clear();

        switch (image)
        {
            case 23:
                Frames[MirAnimation.Standing] = new(0, 4, 10, TimeSpan.FromMilliseconds(600));
                Frames[MirAnimation.Attack] = new(30, 20, 20, TimeSpan.FromMilliseconds(100));
                break;
            case 24:
            case 25:
            case 27:
            case 48:
            case 49:
                Frames[MirAnimation.Standing] = new(0, 4, 0, TimeSpan.FromMilliseconds(600));
                break;

            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 44:
            case 45:
            case 46:
                Frames[MirAnimation.Standing] = new(0, 1, 0, TimeSpan.FromMilliseconds(600));
                break;

            case 42:
            case 43:
                Frames[MirAnimation.Standing] = new(0, 20, 0, TimeSpan.FromMilliseconds(600)) { Blend = true };
                break;

            default:
                Frames[MirAnimation.Standing] = new(0, 4, 10, TimeSpan.FromMilliseconds(600));
                Frames[MirAnimation.Attack] = new(30, 10, 10, TimeSpan.FromMilliseconds(100));
                break;
        }

        // The library changed, so the hit area is marked stale and must be recomputed against the
        // new body image.
        AreaValid = false;
    }

    protected override void SetAnimation()
    {
        MirAnimation type = MirAnimation.None;

        if (CurrentAction.Action == MirAction.Standing)
        {
            type = MirAnimation.Standing;

            // While standing, an NPC with an Attack entry picks it with a 1 in 10 chance each time
            // the animation is set.
            if (Frames.ContainsKey(MirAnimation.Attack) && Random.Shared.Next(10) == 0)
                type = MirAnimation.Attack;
        }

        // Any other action, or a missing entry, falls back to Frame.Empty rather than leaving a
        // default frame.
        if (type == MirAnimation.None || !Frames.TryGetValue(type, out CurrentFrame))
        {
            CurrentFrame = Frame.Empty;
        }

        CurrentAnimation = type;
    }

    public override void BeginDraw(bool blend = false)
    {
        if (ObjectArea.Size == Size.Empty)
            return;

        if (BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex, out var image))
            return;

        if (!image.TryGetTexture(out var texture))
            return;

        // Blend mode is switched on only around this draw and then restored.
        if (blend)
        {
            Manager.Graphics.SetBlend(true, 1F);
        }
         
        Manager.Graphics.Sprite.Transform = SlimDX.Matrix.Translation(DrawX, DrawY, 0);
           
        Manager.Graphics.Sprite.Draw(texture, Color.White);
        

        if (blend)
        {
            Manager.Graphics.SetBlend(false, 1F);
        }

        // The overlay is drawn only on the non-blend pass, so it appears once per frame.
        if (!blend)
        {
            DrawStaticEffectsForImage(_displayImage);
        }
    }

    public override void DrawName()
    {
        var displayLabel = DrawLabel(Name, FontStyle.Regular, 12, 0, NameColour);
        var npc = NPCInfo;
        // A second bracketed line shows the definition name when the custom name differs, ignoring
        // case; e.g. "Guard Bob" over "[Guard]", placed displayLabel.Height - 7 below the first.
        if (displayLabel != null && npc != null && !string.Equals(Name, Scene.Envir.Language.GetName(npc), StringComparison.OrdinalIgnoreCase))
            DrawLabel(
                "[" + Scene.Envir.Language.GetName(npc) + "]",
                FontStyle.Regular,
                12,
                displayLabel.Height - 7,
                NameColour);
    }

    private void DrawStaticEffectsForImage(int image)
    {
        if (!Scene.Envir.Settings.DrawEffects)
            return;

        // Image 444 draws an overlay sprite 30 frames on from the body frame.
        if (image != 444)
            return;

        if (ObjectArea.Size == Size.Empty)
            return;

        // The overlay frame sits 30 indices after the current body frame in the same library.
        if (BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 30, out var overlayImage))
            return;

        if (!overlayImage.TryGetTexture(out var texture))
            return;

        Manager.Graphics.SetBlend(true, 1F);

        // The overlay uses its own image offsets, so the body area origin is subtracted from the
        // draw position before they are added.
        Manager.Graphics.Sprite.Transform = SlimDX.Matrix.Translation(
            DrawX - ObjectArea.X + overlayImage.OffsetX,
            DrawY - ObjectArea.Y + overlayImage.OffsetY,
            0);

        Manager.Graphics.Sprite.Draw(texture, Color.White);

        Manager.Graphics.SetBlend(false, 1F);
    }

    protected override void CalculateArea()
    {
        base.CalculateArea();

        var bodyRect = DXImageLibrary.GetArea(BodyLibrary, RenderFrameIndex, true);

        // An empty rect leaves the area empty, which turns off drawing and hit testing for this
        // frame.
        ObjectArea = !bodyRect.IsEmpty ? bodyRect : Rectangle.Empty;
    }

    public override bool MouseOver(int x, int y)
    {
        // Screen point becomes area-relative; e.g. area (−20,−40) 50×80 and a point at DrawX+10
        // gives x=10, in bounds, then x=−10 in image coordinates below.
        x -= DrawX;
        y -= DrawY;

        if (x < 0 || y < 0 || x >= ObjectArea.Width || y >= ObjectArea.Height)
            return false;

        Rectangle r = ObjectArea;

        x += r.X;
        y += r.Y;

        return BodyLibrary != null && BodyLibrary.VisiblePixel(RenderFrameIndex, x, y, 2);
    }
}
