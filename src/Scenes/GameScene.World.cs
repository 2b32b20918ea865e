using DXLibrary.Controls;
using Game.Models;
using Shared.Enums;
using Shared.Network.Server;
using System.Drawing;

namespace Game.Scenes;

/// <summary>
/// The server's world packets: the user's start and map, objects coming into view, and what they
/// do until they leave it.
/// </summary>
public partial class GameScene
{
    /// <summary>Size of one map cell in pixels.</summary>
    public const int CellWidth = 48, CellHeight = 32;

    /// <summary>The object with this id on the map, the user included; null when not in view.</summary>
    public MapObject FindObject(long id) => MapControl.Objects.FirstOrDefault(x => x.Id == id);

    public void Process(StartInformation p)
    {
        if (!MapControl.Objects.Contains(User)) MapControl.Objects.Add(User);
        User.Load(p);

        Gold = p.Gold;
        BindPoint = p.BindPoint;
        AttackMode = p.AttackMode;
        PetMode = p.PetMode;
        Connected = true;

        // The chat box stands from the start, not only once a message arrives.
        ChatTabControl.IsVisible = true;

        // A reconnect (GConnection.AutoReconnect) carries the automation over to the new game.
        if (Envir.StartAutoPlay)
        {
            Envir.StartAutoPlay = false;
            AutoPlay = true;
            AutoMove.ExploreMapInfo = Envir.ExploreMapInfo;
            AutoControlWindow.UpdateDisplay();
        }

        UpdateSafeZoneBuff();
    }

    /// <summary>Back to the character select; the character list the server sends next fills it.</summary>
    public void Process(GameLogout p)
    {
        Manager.Scene = new SelectScene(Envir);
        Dispose();
    }

    public void Process(MapChanged p)
    {
        User.ChangeMap(p.MapInfo, p.Location, p.Direction);
        UpdateSafeZoneBuff();
    }

    public void Process(UserLocation p)
    {
        User.ServerLocation(p.Location, p.Direction);
        UpdateSafeZoneBuff();
    }

    public void Process(StatsUpdate p)
    {
        User.Stats = p.Stats;
        User.MaxHealth = User.Stats[StatType.HP];
        CharacterWindow.UpdateStats();
    }

    #region Objects coming into view

    /// <summary>Puts a new object on the map in place of any older copy with its id.</summary>
    private T Add<T>(T ob, long id) where T : MapObject
    {
        MapObject old = FindObject(id);
        if (old != null && old != User) old.Remove();

        MapControl.Objects.Add(ob);
        return ob;
    }

    public void Process(ObjectPlayer p)
    {
        if (p.Id == User.Id) return;
        Add(new PlayerObject(this), p.Id).Load(p);
    }

    public void Process(ObjectMonster p)
    {
        Add(new MonsterObject(this), p.Id).Load(p);
    }

    public void Process(ObjectNPC p)
    {
        Add(new NPCObject(this), p.Id).Load(p);
    }

    public void Process(ObjectItem p)
    {
        Add(new ItemObject(this), p.Id).Load(p);
    }

    public void Process(ObjectSpell p)
    {
        Add(new SpellObject(this), p.Id).Load(p);
    }

    public void Process(ObjectRemove p)
    {
        MapObject ob = FindObject(p.ObjectId);
        if (ob == null || ob == User) return;

        if (AutoAttack.Target == ob || AutoAttack.UserTarget == ob) AutoAttack.ClearTarget();
        ob.Remove();
    }

    #endregion

    #region Actions of others

    /// <summary>
    /// Queues an action the server reports for another object; the user's own actions are
    /// started by the user and confirmed through UserLocation.
    /// </summary>
    private void QueueAction(long id, ActionInformation action)
    {
        MapObject ob = FindObject(id);
        if (ob == null || ob == User) return;

        action.MapInfo = ob.MapInfo;
        ob.ActionList.Add(action);
        ob.FinalLocation = action.Location;
    }

    public void Process(ObjectTurn p) =>
        QueueAction(p.ObjectId, new ActionInformation { Action = MirAction.Standing, Location = p.Location, Direction = p.Direction });

    public void Process(ObjectMove p) =>
        QueueAction(p.ObjectId, new ActionInformation { Action = MirAction.Moving, Location = p.Location, Direction = p.Direction, Steps = p.Distance });

    public void Process(ObjectAttack p)
    {
        var action = new ActionInformation { Action = p.Action, Location = p.Location, Direction = p.Direction, Magic = p.AttackMagic };

        MapObject target = FindObject(p.TargetId);
        if (target != null) action.Targets.Add(target);

        QueueAction(p.ObjectId, action);
    }

    public void Process(ObjectMagic p)
    {
        MapObject ob = FindObject(p.ObjectId);

        var action = new ActionInformation
        {
            // Players cast; monsters play their spell attack.
            Action = ob is PlayerObject ? MirAction.Cast : MirAction.Spell,
            Location = p.Location,
            Direction = p.Direction,
            Magic = p.Type,
        };

        foreach (long id in p.Targets)
            if (FindObject(id) is MapObject target) action.Targets.Add(target);

        action.TargetLocations.AddRange(p.Locations);

        QueueAction(p.ObjectId, action);
    }

    public void Process(ObjectStruck p)
    {
        MapObject ob = FindObject(p.ObjectId);
        if (ob == null) return;

        if (ob == User)
        {
            // Being hit counts as combat and takes the breath for running for a moment.
            User.CombatTime = Manager.GameTime;
            User.NextRunTime = Manager.GameTime.AddSeconds(1);
            if (User.ActionList.Count > 0 || User.CurrentAction.Action != MirAction.Standing) return;
        }

        ob.ActionList.Add(new ActionInformation { Action = MirAction.Struck, MapInfo = ob.MapInfo, Location = ob.FinalLocation, Direction = p.Direction });
    }

    public void Process(HealthChanged p)
    {
        MapObject ob = FindObject(p.ObjectId);
        if (ob == null) return;

        ob.Health = Math.Max(0, ob.MaxHealth > 0 ? Math.Min(ob.MaxHealth, ob.Health + p.Change) : ob.Health + p.Change);
        ob.Damages.Add((p.Change, Manager.GameTime.AddMilliseconds(1500)));
    }

    public void Process(ManaChanged p)
    {
        User.CurrentMana = Math.Max(0, Math.Min(User.Stats[StatType.MP], User.CurrentMana + p.Change));
    }

    public void Process(ObjectDied p)
    {
        MapObject ob = FindObject(p.ObjectId);
        if (ob == null) return;

        ob.ActionList.Add(new ActionInformation { Action = MirAction.Die, MapInfo = ob.MapInfo, Location = p.Location, Direction = p.Direction });
        ob.FinalLocation = p.Location;
        ob.Dead = true;

        if (ob == User)
            ShowDeathMessage();
        else if (AutoAttack.Target == ob || AutoAttack.UserTarget == ob)
            AutoAttack.ClearTarget();
    }

    public void Process(ObjectRevive p)
    {
        MapObject ob = FindObject(p.ObjectId);
        if (ob == null) return;

        ob.ActionList.Clear();
        ob.ActionList.Add(new ActionInformation { Action = MirAction.Revive, MapInfo = ob.MapInfo, Location = p.Location, Direction = ob.Direction });
        ob.FinalLocation = p.Location;
        ob.Dead = false;
        ob.UpdateMaps();

        if (ob == User)
        {
            User.ActionSentTime = DateTime.MinValue;
            DeathMessageBox?.Dispose();
        }
    }

    #endregion
}
