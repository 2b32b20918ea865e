using Game.Scenes;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using System.Drawing;

namespace Game.Models;

/// <summary>
/// The player's own character. It starts each of its actions at once and tells the server; the
/// server's answer (a UserLocation) either leaves it there or puts it back.
/// </summary>
public class UserObject : PlayerObject
{
    public int CharacterId { get; set; }

    public Stats Stats { get; set; } = new();

    public int CurrentHealth { get => Health; set => Health = value; }
    public int CurrentMana { get; set; }

    public long Experience { get; set; }
    public long MaxExperience { get; set; }

    /// <summary>While an action waits for the server's answer, no other is sent.</summary>
    public DateTime ActionSentTime { get; set; }
    public DateTime NextActionTime { get; set; }
    public DateTime AttackTime { get; set; }
    public DateTime MagicTime { get; set; }
    public DateTime NextRunTime { get; set; }

    /// <summary>
    /// MinValue until the first step after a click; running is allowed once a walk has begun.
    /// </summary>
    public DateTime CanRunTime { get; set; }

    public bool CanMove => !Dead;
    public bool CanRun => CanMove && CanRunTime != DateTime.MinValue && GameTime >= CanRunTime;
    public bool CanAttack => !Dead && GameTime >= AttackTime;
    public bool CanMagic => !Dead && GameTime >= MagicTime;
    public bool CanDash => !Dead && GameTime >= NextActionTime;

    /// <summary>Weight of the items held in the hands.</summary>
    public int HandWeight => EquippedWeight(true);
    /// <summary>Weight of every other item worn.</summary>
    public int BodyWeight => EquippedWeight(false);

    /// <summary>How long the server waits for an answer before the lock opens anyway.</summary>
    private static readonly TimeSpan ActionTimeOut = TimeSpan.FromSeconds(2);

    public UserObject(GameScene scene) : base(scene)
    {
    }

    public override bool Blocking => false;

    private int EquippedWeight(bool hands)
    {
        int weight = 0;
        foreach (UserItem item in Scene.CharacterWindow.Grid.Items)
        {
            if (item?.Info == null) continue;
            bool inHand = (EquipmentSlot)item.Slot is EquipmentSlot.Weapon or EquipmentSlot.Torch or EquipmentSlot.Shield or EquipmentSlot.SubWeapon;
            if (inHand == hands) weight += item.Info.Weight;
        }
        return weight;
    }

    /// <summary>Experience needed to pass the given level.</summary>
    public static long GetMaxExperienceForLevel(int level) => level <= 0 ? 0 : 100L * level * level;

    /// <summary>
    /// Turns surplus experience into levels, at most maxLevels of them, carrying what is left
    /// over into the next level.
    /// </summary>
    public void ApplyPendingLevelUps(int maxLevels)
    {
        for (int i = 0; i < maxLevels && MaxExperience > 0 && Experience >= MaxExperience; i++)
        {
            Experience -= MaxExperience;
            Level++;
            MaxExperience = GetMaxExperienceForLevel(Level);
        }
    }

    /// <summary>
    /// Starts a turn, walk, run, attack or cast that the user or the automation asks for, when
    /// the user is free to act, and sends it to the server.
    /// </summary>
    public void AttemptAction(ActionInformation action)
    {
        if (Dead || GameTime < NextActionTime || GameTime < ActionSentTime || ActionList.Count > 0) return;

        switch (action.Action)
        {
            case MirAction.Standing:
                Scene.Envir.Enqueue(new Turn { Direction = action.Direction });
                break;
            case MirAction.Moving:
                if (!CanMove) return;
                if (action.Steps > 1 && !CanRun) return;

                if (action.Steps > 1)
                    Scene.Envir.Enqueue(new Run { Direction = action.Direction });
                else
                {
                    Scene.Envir.Enqueue(new Walk { Direction = action.Direction });
                    if (CanRunTime == DateTime.MinValue) CanRunTime = GameTime;
                }
                break;
            case MirAction.Attack:
            case MirAction.Attack1:
            case MirAction.Spell:
                if (!CanAttack) return;

                Scene.Envir.Enqueue(new Attack { Direction = action.Direction, Action = action.Action, AttackMagic = action.Magic });
                AttackTime = GameTime.AddMilliseconds(Math.Max(400, 1000 - Stats[StatType.AttackSpeed] * 50));
                action.Action = MirAction.Attack;
                break;
            case MirAction.Magic:
                if (!CanMagic) return;

                Scene.Envir.Enqueue(new Magic
                {
                    Direction = action.Direction,
                    Type = action.Magic,
                    Target = action.Targets.Count > 0 ? action.Targets[0].Id : 0,
                    Location = action.TargetLocations.Count > 0 ? action.TargetLocations[0] : action.Targets.Count > 0 ? action.Targets[0].Location : Location,
                });
                MagicTime = GameTime.AddSeconds(1);
                action.Action = MirAction.Cast;
                break;
            default:
                return;
        }

        ActionSentTime = GameTime.Add(ActionTimeOut);
        FinalLocation = action.Location;
        SetAction(action);
        NextActionTime = FrameStartTime + CurrentFrame.TotalDelay;
    }

    /// <summary>
    /// The server's word on where the user stands and faces. Equal to what the user has reached,
    /// it confirms the last action; different, the user is put back there.
    /// </summary>
    public void ServerLocation(Point location, MirDirection direction)
    {
        ActionSentTime = DateTime.MinValue;

        if (location == Location && direction == Direction) return;

        ActionList.Clear();
        FinalLocation = location;
        NextActionTime = DateTime.MinValue;
        SetAction(new ActionInformation { Action = MirAction.Standing, MapInfo = MapInfo, Location = location, Direction = direction });
    }

    /// <summary>Fills the user from the character the server starts the game with.</summary>
    public void Load(StartInformation p)
    {
        Id = p.ObjectId;
        CharacterId = p.CharacterId;
        Name = p.Name;
        GuildName = p.GuildName;
        Level = p.Level;
        Gender = p.Gender;
        Class = p.Class;
        Hair = p.Hair;
        Weapon = p.Weapon;
        Armour = p.Armour;
        UpdateLibraries();

        Stats = p.Stats ?? new Stats();
        MaxHealth = Stats[StatType.HP];
        CurrentHealth = p.Health;
        CurrentMana = p.Mana;
        Experience = p.Experience;
        MaxExperience = GetMaxExperienceForLevel(Level);

        ChangeMap(p.MapInfo, p.Location, p.Direction);

        if (p.Dead)
            SetAction(new ActionInformation { Action = MirAction.Dead, MapInfo = MapInfo, Location = Location, Direction = Direction });
    }

    /// <summary>
    /// Puts the user on a map (loading the map file through MapControl) at a cell, standing.
    /// Everything else seen on the old map is dropped; the server sends what is in view.
    /// </summary>
    public void ChangeMap(MapInfo map, Point location, MirDirection direction)
    {
        foreach (MapObject ob in MapControl.Objects.ToList())
            if (ob != this) Scene.Process(new ObjectRemove { ObjectId = ob.Id });

        ActionList.Clear();
        ActionSentTime = DateTime.MinValue;
        NextActionTime = DateTime.MinValue;

        MapInfo = map;
        MapControl.MapInfo = map;

        FinalLocation = location;
        SetAction(new ActionInformation { Action = MirAction.Standing, MapInfo = map, Location = location, Direction = direction });
        // The map's cell lists were rebuilt, so the user is filed again.
        LocationChanged();
    }
}
