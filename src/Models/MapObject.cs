using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Scenes;
using Game.Scenes.Game;
using Shared.DbModels;
using Shared.Enums;
using SlimDX;
using System.Drawing;

namespace Game.Models;

/// <summary>
/// Something standing on the map: a player, monster, NPC, dropped item or spell. It is on the map
/// once added to MapControl.Objects, and plays its actions one after another: an action runs for
/// the total delay of its animation frames, then the next queued action (or standing) begins.
/// </summary>
public abstract class MapObject
{
    public const int CellWidth = GameScene.CellWidth, CellHeight = GameScene.CellHeight;

    public GameScene Scene { get; }
    public MapControl MapControl => Scene.MapControl;
    public DXManager Manager => Scene.Manager;
    public DateTime GameTime => Manager.GameTime;

    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string GuildName { get; set; } = string.Empty;
    public int Level { get; set; }
    public Color NameColour { get; set; } = Color.White;

    public int Health { get; set; }
    public int MaxHealth { get; set; }
    public int Light { get; set; }

    public bool Dead { get; set; }
    public bool Undead { get; set; }
    public bool Shocked { get; set; }
    public bool Enraged { get; set; }
    public bool CoolEye { get; set; }
    public bool IsVisible { get; set; } = true;

    public MapInfo MapInfo { get; set; }
    public MirDirection Direction { get; set; }

    public List<PoisonType> Poisons { get; } = [];
    public List<BuffType> VisibleBuffs { get; } = [];
    public List<Effect> Effects { get; } = [];

    /// <summary>Said over the head until ChatTime.</summary>
    public string ChatText { get; set; }
    public DateTime ChatTime { get; set; }

    /// <summary>Damage numbers shown over the object, each for a second and a half.</summary>
    public List<(int Value, DateTime Time)> Damages { get; } = [];

    public abstract bool Blocking { get; }

    #region Location

    /// <summary>
    /// The cell the object stands on. A walk moves it to the destination at once; MovementX and
    /// MovementY then slide the drawing from the old cell to the new one.
    /// </summary>
    public Point Location
    {
        get;
        set
        {
            // The first placement files the object even at (0, 0).
            if (field == value && _rowLocation == value) return;
            field = value;
            LocationChanged();
        }
    }

    /// <summary>Where the object will stand once every queued action has played.</summary>
    public Point FinalLocation { get; set; }

    private Point? _rowLocation;

    /// <summary>
    /// Files the object under its cell in MapControl.ObjectsRows (out of the old one) and moves its
    /// mark on the maps. Safe to call again: an object is only ever filed under one cell.
    /// </summary>
    protected void LocationChanged()
    {
        // An object that is not on the map (a preview) is filed nowhere.
        if (!MapControl.Objects.Contains(this)) return;

        if (_rowLocation is Point old)
            MapControl.RemoveObjectRow(this, old);

        MapControl.AddObjectRow(this, Location);
        _rowLocation = Location;

        UpdateMaps();
    }

    /// <summary>Moves or adds this object's mark on the mini map and the big map.</summary>
    public void UpdateMaps()
    {
        Scene.MiniMapWindow.ObjectUpdate(this);
        Scene.BigMapWindow.ObjectUpdate(this);
    }

    /// <summary>Pixels between where the object is drawn and its cell, while it walks.</summary>
    public int MovementX { get; set; }
    public int MovementY { get; set; }

    private Point _movementOrigin;

    /// <summary>
    /// Where the frame image is drawn on screen, worked out by Process; a preview drawn outside the
    /// map sets them itself.
    /// </summary>
    public int DrawX { get; set; }
    public int DrawY { get; set; }

    /// <summary>
    /// The map row after whose front tiles the object is drawn: while it walks up out of a lower
    /// row, the row it is still drawn over.
    /// </summary>
    public virtual int MapDrawY => Location.Y + (MovementY > 0 ? (MovementY + CellHeight - 1) / CellHeight : 0);

    #endregion

    #region Actions and frames

    public List<ActionInformation> ActionList { get; } = [];
    public ActionInformation CurrentAction { get; set; } = new();
    public MirAnimation CurrentAnimation { get; set; }
    public Frame CurrentFrame = Frame.Empty;
    public DateTime FrameStartTime;
    public int FrameIndex { get; set; } = -1;

    /// <summary>The library image of the current frame; a change marks the area stale.</summary>
    public int RenderFrameIndex
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            AreaValid = false;
        }
    }

    public bool AreaValid { get; set; }

    /// <summary>The frame image's rectangle relative to the cell; worked out when first read.</summary>
    public Rectangle ObjectArea
    {
        get
        {
            if (AreaValid) return field;
            AreaValid = true;
            CalculateArea();
            return field;
        }
        set;
    }

    protected MapObject(GameScene scene)
    {
        Scene = scene;
    }

    public virtual void Process()
    {
        UpdateFrame();

        if (ChatText != null && GameTime >= ChatTime)
            ChatText = null;

        Damages.RemoveAll(x => GameTime >= x.Time);

        DrawX = (Location.X - MapControl.StartX) * CellWidth + MovementX - Scene.User.MovementX + ObjectArea.X;
        DrawY = (Location.Y - MapControl.StartY) * CellHeight + MovementY - Scene.User.MovementY + ObjectArea.Y;
    }

    /// <summary>
    /// Works the frame out from the time since the action began, so a slow frame rate skips
    /// frames rather than slowing the action. An action that has run its course hands over to the
    /// next one.
    /// </summary>
    public virtual void UpdateFrame()
    {
        // Standing and lying dead give way at once to a queued action.
        if (GameTime - FrameStartTime >= CurrentFrame.TotalDelay ||
            ActionList.Count > 0 && CurrentAction.Action is MirAction.Standing or MirAction.Dead)
            NextAction();

        ShowFrame();
    }

    /// <summary>Sets the frame, the slide of a move and the image for the time into the action.</summary>
    private void ShowFrame()
    {
        TimeSpan elapsed = GameTime - FrameStartTime;
        int index = CurrentFrame.Count == 0 ? 0 : CurrentFrame.GetFrame(elapsed);

        switch (CurrentAction.Action)
        {
            case MirAction.Moving:
            case MirAction.Pushed:
                // The slide shrinks from the whole distance to nothing over the action.
                double left = CurrentFrame.TotalDelay.Ticks == 0 ? 0 : Math.Max(0, 1 - elapsed.Ticks / (double)CurrentFrame.TotalDelay.Ticks);
                MovementX = (int)((_movementOrigin.X - Location.X) * CellWidth * left);
                MovementY = (int)((_movementOrigin.Y - Location.Y) * CellHeight * left);
                break;
            default:
                MovementX = 0;
                MovementY = 0;
                break;
        }

        RenderFrameIndex = CurrentFrame.Start + CurrentFrame.OffSet * ((int)Direction - 1) + index;

        if (index == FrameIndex) return;

        FrameIndex = index;
        FrameChanged();
    }

    /// <summary>
    /// Starts the next queued action; with none queued, a dead object lies still, a standing one
    /// idles again and anything else returns to standing where it ended.
    /// </summary>
    protected virtual void NextAction()
    {
        if (ActionList.Count > 0)
        {
            ActionInformation next = ActionList[0];
            ActionList.RemoveAt(0);
            SetAction(next);
            return;
        }

        switch (CurrentAction.Action)
        {
            case MirAction.Dead:
                // Held on the last frame.
                FrameStartTime = GameTime - CurrentFrame.TotalDelay;
                return;
            case MirAction.Die:
                SetAction(new ActionInformation { Action = MirAction.Dead, MapInfo = MapInfo, Location = Location, Direction = Direction });
                return;
            default:
                SetAction(new ActionInformation { Action = MirAction.Standing, MapInfo = MapInfo, Location = Location, Direction = Direction });
                return;
        }
    }

    protected virtual void SetAction(ActionInformation action)
    {
        _movementOrigin = Location;

        CurrentAction = action;
        Direction = action.Direction;
        if (action.MapInfo != null) MapInfo = action.MapInfo;
        Location = action.Location;

        switch (action.Action)
        {
            case MirAction.Die:
            case MirAction.Dead:
                Dead = true;
                break;
            case MirAction.Revive:
                Dead = false;
                break;
        }

        SetAnimation();
        if (CurrentFrame == null) CurrentFrame = Frame.Empty;

        FrameStartTime = GameTime;
        FrameIndex = -1;
        // Only the frame: an action without frames must not hand over again from in here.
        ShowFrame();
    }

    /// <summary>Picks CurrentFrame and CurrentAnimation for CurrentAction.</summary>
    protected abstract void SetAnimation();

    public virtual void FrameChanged()
    {
        AreaValid = false;
        MapControl.DirtyTexture();
    }

    protected virtual void CalculateArea()
    {
        ObjectArea = Rectangle.Empty;
    }

    /// <summary>Takes the object off the map, out of its cell and off the maps.</summary>
    public virtual void Remove()
    {
        MapControl.Objects.Remove(this);
        if (_rowLocation is Point old)
            MapControl.RemoveObjectRow(this, old);
        _rowLocation = null;

        foreach (Effect effect in Effects.ToList())
            effect.Remove();

        Scene.MiniMapWindow.ObjectRemove(this);
        Scene.BigMapWindow.ObjectRemove(this);

        if (MapControl.MouseObject == this) MapControl.MouseObject = null;
    }

    #endregion

    #region Drawing

    public abstract void BeginDraw(bool blend = false);

    public virtual void DrawName()
    {
        DrawLabel(Name, FontStyle.Regular, 12, 0, NameColour);
    }

    public virtual bool MouseOver(int x, int y) => false;

    /// <summary>Draws one layer image at this object's place, shifted by x, y.</summary>
    public void DrawImage(DXImageLibrary library, int index, int x, int y, Color colour)
    {
        if (library == null || !library.TryGetImage(index, out DXImage image) || !image.TryGetTexture(out DXTexture texture))
            return;

        Manager.Graphics.Sprite.Transform = Matrix.Translation(x + image.OffsetX, y + image.OffsetY, 0);
        Manager.Graphics.Sprite.Draw(texture, colour);
    }

    /// <summary>
    /// Draws text centred over the object, offsetY pixels below the name line. Labels are kept in
    /// GameScene.ObjectNameLabels and reused for the same text, style and colour.
    /// </summary>
    private const int MaxLabels = 200;

    public DXLabelControl DrawLabel(string text, FontStyle style, float size, float offsetY, Color colour)
    {
        if (string.IsNullOrEmpty(text)) return null;

        DXLabelControl label = Scene.ObjectNameLabels.FirstOrDefault(x => x.Text == text && x.FontColour == colour && x.FontStyle == style && x.FontSize == size);

        if (label == null)
        {
            label = new DXLabelControl
            {
                Manager = Manager,
                Text = text,
                FontStyle = style,
                FontSize = size,
                FontColour = colour,
                Outline = true,
                OutlineColour = Color.Black,
                IsVisible = true,
            };
            Scene.ObjectNameLabels.Add(label);

            // Chat lines and damage numbers keep bringing new texts; the oldest label goes.
            if (Scene.ObjectNameLabels.Count > MaxLabels)
            {
                Scene.ObjectNameLabels[0].Dispose();
                Scene.ObjectNameLabels.RemoveAt(0);
            }
        }

        int x = (Location.X - MapControl.StartX) * CellWidth + MovementX - Scene.User.MovementX + CellWidth / 2 - label.Size.Width / 2;
        int y = (int)((Location.Y - MapControl.StartY) * CellHeight + MovementY - Scene.User.MovementY - 50 + offsetY);

        label.Location = new Point(x, y);
        label.Draw();

        return label;
    }

    /// <summary>Health bars are shown for the living that have health to show.</summary>
    public virtual bool CanDrawHealth() => Scene.Envir.Settings.DrawHealthBars && !Dead && MaxHealth > 0;

    public void DrawHealth()
    {
        int x = (Location.X - MapControl.StartX) * CellWidth + MovementX - Scene.User.MovementX + 4;
        int y = (Location.Y - MapControl.StartY) * CellHeight + MovementY - Scene.User.MovementY - 54;
        int width = CellWidth - 8;

        DrawBar(x, y, width, 4, Color.FromArgb(150, 0, 0, 0));
        DrawBar(x, y, Math.Max(0, Math.Min(width, width * Health / Math.Max(1, MaxHealth))), 4, Color.Red);
    }

    public void DrawPoisons()
    {
        int x = (Location.X - MapControl.StartX) * CellWidth + MovementX - Scene.User.MovementX + 4;
        int y = (Location.Y - MapControl.StartY) * CellHeight + MovementY - Scene.User.MovementY - 60;

        foreach (PoisonType poison in Poisons)
        {
            DrawBar(x, y, 5, 5, GetPoisonColour(poison));
            x += 6;
        }
    }

    public void DrawBuffs()
    {
        int x = (Location.X - MapControl.StartX) * CellWidth + MovementX - Scene.User.MovementX + CellWidth - 9;
        int y = (Location.Y - MapControl.StartY) * CellHeight + MovementY - Scene.User.MovementY - 60;

        foreach (BuffType buff in VisibleBuffs)
        {
            if (buff is BuffType.SafeZone or BuffType.GameMaster) continue;
            DrawBar(x, y, 5, 5, Color.Gold);
            x -= 6;
        }
    }

    /// <summary>Monsters the user hunts for a quest carry the quest icon over their head.</summary>
    public void DrawQuestIcon()
    {
        if (this is not MonsterObject monster || Dead || !Scene.IsQuestTarget(monster)) return;

        Scene.ObjectQuestIcon.Location = new Point(
            (Location.X - MapControl.StartX) * CellWidth + MovementX - Scene.User.MovementX + CellWidth / 2,
            (Location.Y - MapControl.StartY) * CellHeight + MovementY - Scene.User.MovementY - 70);
        Scene.ObjectQuestIcon.Draw();
    }

    public void DrawChat()
    {
        if (string.IsNullOrEmpty(ChatText)) return;

        DrawLabel(ChatText, FontStyle.Regular, 10, -20, Color.White);
    }

    public void DrawDamage()
    {
        int offset = -30;
        foreach ((int value, DateTime time) in Damages)
        {
            DrawLabel(value > 0 ? $"+{value}" : value.ToString(), FontStyle.Bold, 11, offset, value > 0 ? Color.LimeGreen : Color.Red);
            offset -= 14;
        }
    }

    private void DrawBar(int x, int y, int width, int height, Color colour)
    {
        if (width <= 0) return;

        Manager.Graphics.Sprite.Transform = Matrix.Scaling(width, height, 1) * Matrix.Translation(x, y, 0);
        Manager.Graphics.Sprite.Draw(Manager.Graphics.WhiteTexture, colour);
    }

    /// <summary>The tint of a poisoned body; white when not poisoned.</summary>
    public Color GetPoisonColour()
    {
        return Poisons.Count == 0 ? Color.White : GetPoisonColour(Poisons[Poisons.Count - 1]);
    }

    private static Color GetPoisonColour(PoisonType poison) => poison switch
    {
        PoisonType.DecreaseDefence => Color.IndianRed,
        PoisonType.DecreaseMagicDefence => Color.MediumPurple,
        _ => Color.LimeGreen,
    };

    /// <summary>Shows the effect that marks a buff on the body as it is gained.</summary>
    public void ApplyBuffEffect(BuffType type)
    {
        switch (type)
        {
            case BuffType.MagicShield:
                Effect.CreateEffect(Scene, EffectType.MagicShieldUp).Owner = this;
                break;
        }
    }

    #endregion
}
