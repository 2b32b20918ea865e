/*
 * Drives the character's automatic combat one tick at a time. Process first drops expired queued
 * actions and timed ignores, then either replays a queued UserAction or keeps or finds a target
 * through FindTarget. Item targets are walked to and picked up; monster and player targets go to a
 * class routine whose Try methods cast spells or melee in priority order. Movement is only
 * requested, never performed: HasLocation, TargetLocation and TargetMapInfo hold the walk request
 * and ClearTargetLocation withdraws it. SearchNearestObject scans tiles ring by ring,
 * GetBestLocation picks area-spell centres, and shared timestamps such as NextHealingTime and
 * AutoEquipTime throttle casts and equip requests across methods.
 */
using DXLibrary;
using Game.Scenes;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Shared.Network.Server;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Game.Models.Automation;
public class AutoAttack
{
    /// <summary>
    /// Every piece of state the automation reads or changes is reached through this scene: the
    /// user, the map, the windows, the magic list and the outgoing message queue.
    /// </summary>
    public GameScene Scene { get; }
    public UserObject User => Scene.User;

    /// <summary>
    /// Current automatic target, which may be a monster, a player or an item. The setter stores
    /// into the field keyword's backing store and refreshes the target window only when the
    /// reference changes, so assigning the same object every tick costs nothing.
    /// </summary>
    public MapObject Target
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            Scene.TargetWindow.UpdateDisplay();
        }
    }

    /// <summary>
    /// Monster last hit by a queued manual single-target spell, recorded in Process.
    /// FindManualMagicTarget prefers it over UserTarget and Target while it is alive.
    /// </summary>
    public MonsterObject MagicTarget
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            Scene.TargetWindow.UpdateDisplay();
        }
    }

    /// <summary>
    /// Target chosen by the player. While it is set, Process copies it into Target every tick and
    /// skips automatic validation and searching.
    /// </summary>
    public MapObject UserTarget
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            Scene.TargetWindow.UpdateDisplay();
        }
    }

    /// <summary>
    /// Set by TryRunAway once it has chosen a flee tile. While it is true, Process returns before
    /// the class routine, so no attack is attempted during the retreat.
    /// </summary>
    public bool RunningAway { get; set; }

    /// <summary>
    /// Ids of items for which a PickUp request has been sent. FindTarget skips these, so an item is
    /// not chased again while the request is pending.
    /// </summary>
    public List<long> PickUpList { get; set; } = [];

    /// <summary>
    /// Earliest game times at which the related action may run again. NextHealingTime is shared by
    /// TryHealing, TryMassHealing and TryMassHiding, so a cast by any of them starts the 3-second
    /// wait for all three. AutoEquipTime limits TryEquipItem to one inventory scan every 500 ms.
    /// </summary>
    public DateTime NextBladeAvalancheTime, NextRepulsionTime, NextHealingTime,
        SoulShieldTime, BlessedArmourTime, UltimateEnhancerTime, AutoEquipTime,
        NextTargetTime;

    /// <summary>
    /// Effect of the poison last used by TryPoisoning. EnsurePoisonEquipped tries to equip this
    /// kind first.
    /// </summary>
    public ItemEffect LastPoisonType;

    public Point UserLocation => User.Location;
    public AutoMove AutoMove => Scene.AutoMove;
    /// <summary>
    /// Walk request written by this class. When HasLocation is true, TargetLocation on
    /// TargetMapInfo is where the character should go. ClearTargetLocation resets all three
    /// together.
    /// </summary>
    public bool HasLocation { get; set; }
    public Point TargetLocation { get; set; }
    public MapInfo TargetMapInfo { get; set; }

    /// <summary>
    /// Targets skipped by FindTarget until IgnoredUntil. Process removes expired entries at the
    /// start of each tick, and IgnoreTarget adds entries that last one minute.
    /// </summary>
    public List<(long Id, DateTime IgnoredUntil)> IgnoreTargets { get; set; } = [];

    public bool CanAttack => User.CanAttack;
    public bool CanMagic => User.CanMagic;

    public RouteMapData MapData => Scene.MapControl.MapData;

    /// <summary>
    /// Clock for every throttle in this class. Server-side times such as NextCastTime and OwnerTime
    /// are compared against Scene.Envir.ServerTime instead.
    /// </summary>
    public DateTime GameTime => Scene.Manager.GameTime;

    /// <summary>
    /// A manual action waiting to be sent once the character is free. Process discards it when
    /// GameTime reaches UserActionTime.
    /// </summary>
    public ActionInformation UserAction { get; set; }
    public DateTime UserActionTime { get; set; }

    public DateTime LastLocationTime { get; set; } = DateTime.MaxValue;
    public Point LastLocation { get; set; }

    public AutoAttack(GameScene scene)
    {
        Scene = scene;
    }

    /// <summary>
    /// Runs one automation tick. The order matters: expired actions and ignores are dropped first,
    /// so the later checks see current state. A pending UserAction then takes the whole tick, so no
    /// automatic target work happens in the same frame.
    /// </summary>
    public void Process()
    {
        if (GameTime >= UserActionTime) UserAction = null;
        IgnoreTargets.RemoveAll(x => GameTime >= x.IgnoredUntil);

        // The queued action is sent only when the action and magic cooldowns have both passed and
        // no client-side actions are still pending. Until then it waits on later ticks, or until
        // it expires.
        if (UserAction != null && GameTime >= User.NextActionTime && GameTime >= User.MagicTime && User.ActionList.Count == 0)
        {
            User.AttemptAction(UserAction);

            // For the listed single-target spells, the action's first target becomes MagicTarget
            // if it is a monster, so later manual casts can reuse it.
            switch (UserAction.Magic)
            {
                case MagicType.Blunder:
                case MagicType.Fireball:
                case MagicType.ThunderBolt:
                case MagicType.FireBall:
                case MagicType.ElectricShock:
                case MagicType.IceThrust:
                case MagicType.TurnUndead:
                case MagicType.Vampirism:
                case MagicType.FlameDisruptor:
                case MagicType.Poisoning:
                case MagicType.SoulFireBall:
                case MagicType.MeteorStrike:
                case MagicType.FrostCrunch:
                case MagicType.BlindEyes:
                    if (UserAction.Targets.FirstOrDefault() is MonsterObject monster)
                        MagicTarget = monster;
                    break;
            }

            // Cleared after one attempt, so the action is sent once whatever the outcome.
            UserAction = null;
        }
        else
        {
            // A player-chosen target always overrides the automatic one.
            if (UserTarget != null)
                Target = UserTarget;

            //We want to not be clicking too when the map is clicked on/target is clicked
            if (Scene.Manager.FocusControl == Scene.MapControl)
                return;

            // Automatic validation and searching run only when there is no player-chosen target. A
            // UserTarget is therefore kept even when IsValidAttackTarget would reject it.
            if (UserTarget == null)
            {
                CheckMovementRange();

                // Drops a target that no longer passes IsValidAttackTarget. That method rejects
                // everything that is not a monster, so an item target is dropped here every tick
                // and found again by FindTarget below.
                if (Target != null && !IsValidAttackTarget(Target))
                    Target = null;
                
                if (Scene.AutoPlay)
                {
                    // FindTarget is skipped only when all of these hold: the current target is not
                    // an item, some auto-use spell reaches it (InAttackRange ignores melee), and
                    // it is not an AI 55 monster. In every other case a search runs, and
                    // FindTarget keeps the old target unless it finds a strictly closer one.
                    if (!(Target is not ItemObject && InAttackRange(Target) && 
                        !(Target is MonsterObject { MonsterInfo: not null } targetMonster && (int)targetMonster.MonsterInfo.AI == 55))) //Don't find new target if viable monster in attack range.
                        FindTarget();
                }
            }

            // Players are only engaged while Shift is held. With no target there is nothing to
            // walk to, so any pending walk request is withdrawn.
            if (Target == null || (Target is PlayerObject && !Scene.Manager.Shift))
            {
                if (HasLocation)
                    ClearTargetLocation();
            }
            else if (Target is ItemObject)
            {
                // Items are collected by standing on their tile. First a walk request to the item
                // is set; once the user is on it, a PickUp message is sent.
                if (UserLocation != Target.FinalLocation)
                {
                    TargetLocation = Target.FinalLocation;
                    TargetMapInfo = Target.MapInfo;
                    HasLocation = true;
                }
                else if (GameTime >= Scene.PickUpTime && GameTime >= User.ActionSentTime)
                {
                    // Both the scene's pickup throttle and the user's last sent action time must
                    // have passed. Pushing PickUpTime 300 ms ahead allows at most one request per
                    // 300 ms, and the id is remembered so FindTarget will not pick the item again.
                    Scene.PickUpTime = GameTime.AddMilliseconds(300);

                    Scene.Envir.Enqueue(new PickUp { Id = Target.Id });
                    PickUpList.Add(Target.Id);
                }
            }
            else //Monster/Player
            {
                // Without AutoPlay, or against players and player pets (PvPTarget), only plain
                // melee is used and class spells are never cast automatically.
                if(!Scene.AutoPlay || PvPTarget())
                {
                    TryBasicAttack();
                    return;
                }

                // With kiting on, a monster above the user's level is dropped and ignored for a
                // minute. TryRunAway then decides whether to flee from nearby threats before any
                // attack is attempted.
                if (Scene.AutoSettingsWindow.KiteMonsters)
                {
                    if (Target is MonsterObject monster && UserTarget == null && monster.MonsterInfo != null && monster.MonsterInfo.Level > User.Level)
                    {
                        IgnoreTarget(monster);
                        Target = null;
                    }

                    TryRunAway();
                }

                if (RunningAway) return;

                // Each class routine chains its Try methods in priority order. A class without a
                // case does nothing further here.
                switch (Scene.User.Class)
                {
                    case MirClass.Warrior:
                        WarriorProcess();
                        break;
                    case MirClass.Wizard:
                        WizardProcess();
                        break;
                    case MirClass.Taoist:
                        TaoistProcess();
                        break;
                    case MirClass.Assassin:
                        AssassinProcess();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Gives up on a target when the planned route to it strays too far. The check applies only
    /// when AutoMove is heading to the target's own tile on its map and the path has at least
    /// ViewRange steps. If any step lies outside ViewRange of the target, the target is ignored for
    /// a minute. Example: with ViewRange 9, a 12-step path with one step 11 tiles from the target
    /// triggers the ignore.
    /// </summary>
    private void CheckMovementRange()
    {
        if (Target != null &&
            AutoMove.HasLocation &&
            AutoMove.TargetLocation == Target.FinalLocation &&
            AutoMove.TargetMapInfo == Target.MapInfo &&
            AutoMove.PathValid &&
            AutoMove.Path.Count >= Scene.Envir.ViewRange)
        {
            // test every step in the path to see if it's too far away
            foreach (var location in AutoMove.Path)
            {
                if (!location.InRange(Target.FinalLocation, Scene.Envir.ViewRange))
                {
                    IgnoreTarget(Target);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Chooses the nearest suitable monster or pickable item and stores it in Target. Rings are
    /// scanned from distance 0 outwards, monsters before items at each ring, and the scan stops at
    /// the first ring that yields something, so closer rings always win. Within a ring, a monster
    /// already targeting the user is preferred; otherwise the first valid one returned is used,
    /// which is random because SearchNearestObject shuffles each ring.
    /// </summary>
    private void FindTarget()
    {
        // While a target exists, the search runs at most every 100 ms; with no target it runs
        // every tick. Nothing is searched while the map is unknown or while the character needs,
        // or is making, a town trip.
        if ((Target != null && GameTime < NextTargetTime) || Scene.MapControl.MapInfo is null || Scene.AutoTown.NeedTown || Scene.AutoTown.DoingTown) return;
        NextTargetTime = GameTime.AddMilliseconds(100);

        MapObject enemy = null;
        var location = UserLocation;
        // Default search radius in tiles around the search centre.
        var maxRange = 12;

        // When following the leader, the search is centred on a leader who is on the same map and
        // within 20 tiles, and the radius narrows to 8. The character then fights near the leader
        // rather than around itself.
        var leader = Scene.GroupWindow.GetLeaderMember();

        // stick close to the group
        if (Scene.AutoSettingsWindow.FollowLeader && 
            leader != null &&
            leader.Id != User.Id &&
            leader.MapInfo == User.MapInfo &&
            leader.Id != 0 &&
            UserLocation.InRange(leader.Location, 20))
        {
            location = leader.Location;
            maxRange = 8;
        }

        // limit our target range if we're using a travel point
        if (AutoMove.ExploreMapInfo != User.MapInfo)
            maxRange = 2;

        // Distance 0 is the centre tile. The default radius covers rings 0 to 12. When the
        // exploration map differs from the user's map, only rings 0 to 2 are covered, which keeps
        // the character close to its route.
        for (int distance = 0; distance <= maxRange; distance++)
        {
            // Normal hunting applies only when there is no town return point and no player-set
            // move destination. Otherwise the branch below keeps the character on its path.
            if (Scene.AutoTown.ReturnLocation == Point.Empty && Scene.AutoMove.UserTargetLocation == Point.Empty)
            {
                foreach (MonsterObject monster in SearchNearestObject<MonsterObject>(location, distance, distance))
                {
                    // if kiting is on, don't target any monsters higher than user level
                    if (Scene.AutoSettingsWindow.KiteMonsters && monster.MonsterInfo is { Level: > 0 } && monster.MonsterInfo.Level > User.Level)
                        continue;

                    if (!IsValidAttackTarget(monster))
                        continue;

                    // if its right on top of us until we target it, (i.e. when spawned) give it a few seconds before we ignore it
                    if (IgnoreTargets.Any(x => x.Id == monster.Id) && !monster.FinalLocation.InRange(UserLocation, 1))
                        continue;

                    // A monster already attacking the user is taken at once. Otherwise the first
                    // valid monster is remembered, and the ring is searched further for an
                    // attacker.
                    if (monster.TargetId == User.Id)
                    {
                        enemy = monster;
                        break;
                    }

                    if (enemy == null) enemy = monster;
                }
            }
            else if (distance <= 1)
            {
                //Auto Town / User Target Override: only fight what blocks the way
                Target = null;

                // Target was cleared just above, so a find here replaces it even if it is farther
                // away, and an empty result leaves no target. Only rings 0 and 1 around the next
                // path node are checked, so only monsters on or beside the way ahead are fought.
                // If the first node is the user's own tile, the node after it is used.
                if (AutoMove != null && AutoMove.PathValid && AutoMove.Path?.First != null)
                {
                    var node = AutoMove.Path.First;
                    if (node.Value == UserLocation && node.Next != null)
                        node = node.Next;

                    foreach (MonsterObject monster in SearchNearestObject<MonsterObject>(node.Value, distance, distance))
                    {
                        if (!IsValidAttackTarget(monster))
                            continue;

                        if (monster.TargetId == User.Id)
                        {
                            enemy = monster;
                            break;
                        }

                        if (enemy == null) enemy = monster;
                    }
                }
                else
                {
                    // Without a usable path, the ring of tiles adjacent to the search centre is
                    // checked instead.
                    foreach (MonsterObject monster in SearchNearestObject<MonsterObject>(location, 1, 1))
                    {
                        if (!IsValidAttackTarget(monster))
                            continue;

                        if (monster.TargetId == User.Id)
                        {
                            enemy = monster;
                            break;
                        }

                        if (enemy == null) enemy = monster;
                    }
                }
            }

            // A monster found in this ring ends the search before items are considered.
            if (enemy != null)
                break;

            // Might have an enemy or item
            int from = distance;
            int to = distance;

            // Items are searched only from distance 3 on, and on shifted rings. Distance 3 checks
            // rings 0 to 5 at once, and each later distance checks the single ring distance + 2.
            // Example: distance 4 checks ring 6 and distance 12 checks ring 14, so items up to 14
            // tiles away are considered, while monsters within 3 tiles are always found first.
            // With the 2-tile limit, no items are searched at all.
            if (distance >= 3)
            {
                if (distance == 3)
                {
                    from = 0;
                    to += 2;
                }
                else
                {
                    from += 2;
                    to = from;
                }

                foreach (ItemObject item in SearchNearestObject<ItemObject>(location, from, to))
                {
                    // Skips items dropped by players, items the bag cannot take, ignored items
                    // more than one tile away, items already requested, and items the pickup
                    // filter rejects.
                    if (item.PlayerDropped) continue;
                    if (!Scene.InventoryWindow.CanGainItem(item.Item)) continue;
                    if (IgnoreTargets.Any(o => o.Id == item.Id) && !item.FinalLocation.InRange(UserLocation, 1))
                        continue;
                    if (PickUpList.Contains(item.Id)) continue;

                    if (!Scene.IsValidFilter(item)) continue;

                    // Skips items still inside their ownership time unless the owner is the user
                    // or a group member. An OwnerTime of DateTime.MaxValue is not treated as an
                    // active ownership time.
                    if (Scene.Envir.ServerTime < item.OwnerTime && 
                        item.OwnerTime != DateTime.MaxValue && 
                        item.OwnerName != User.Name &&
                        (Scene.GroupWindow.Members.Count == 0 || Scene.GroupWindow.Members.Items.All(ob => ob.Name != item.OwnerName)))
                        continue;

                    // An item under the user's feet needs no walk, so it is taken even if its tile
                    // counts as blocking.
                    if (item.FinalLocation == UserLocation)
                    {
                        enemy = item;
                        break;
                    }

                    // we can't walk to the item for some reason
                    if (AutoMove.IsBlocking(item.FinalLocation))
                        continue;

                    enemy = item;
                    break;
                }

                if (enemy != null)
                    break;
            }
        }

        // Example: a current target 4 tiles from the centre and a find 3 tiles away switches
        // Target; 4 tiles and 4 tiles keeps the old one.
        if (enemy != null)
        {
            // if there's already a target that's the closest, don't re-target just because it's the same distance away
            if (Target == null || Target.FinalLocation.Distance(location) > enemy.FinalLocation.Distance(location))
                Target = enemy;
        }
    }

    /// <summary>
    /// Lazily yields map objects of type T whose ring distance from location is between rangeFrom
    /// and rangeTo, nearest ring first. Each ring is gathered and then yielded in random order.
    /// Callers that stop at the first match get a random pick among equally near objects, and
    /// callers that break early never scan the outer rings. A null MapData yields nothing.
    /// </summary>
    private IEnumerable<T> SearchNearestObject<T>(Point location, int rangeFrom, int rangeTo) where T : MapObject
    {
        if (MapData == null)
        {
            yield break;
        }

        var closest = new List<T>();

        // search outwards from the location in a diamond shape
        // only need to detect on the x axis because the y axis is the same distance
        for (var distance = rangeFrom; distance <= rangeTo; distance++)
        {
            // Ring d covers the tiles whose larger axis offset is exactly d. The top and bottom
            // rows are walked tile by tile; every other row visits only its two ends, because x
            // steps by 2d. Example: d = 1 around (5,5) visits (4..6,4), (4,5), (6,5) and (4..6,6),
            // eight tiles, while d = 0 visits only (5,5).
            for (int y = location.Y - distance; y <= location.Y + distance; y++)
            {
                // Rows above the map are skipped and the first row below it ends the ring, since y
                // only increases. Columns are treated the same way.
                if (y < 0)
                    continue;

                if (y >= MapData.Height)
                    break;

                for (int x = location.X - distance; x <= location.X + distance; x += Math.Abs(y - location.Y) == distance ? 1 : distance * 2)
                {
                    if (x < 0)
                        continue;

                    if (x >= MapData.Width)
                        break;
               
                    // Per-tile object collection, null for tiles that hold nothing.
                    var objsEnum = Scene.MapControl.ObjectsRows[x, y];
                    if (objsEnum == null)
                        continue;
                   
                    foreach (MapObject target in objsEnum)
                    {
                        if (target is T t)
                        {
                            closest.Add(t);
                        }
                    }
                }
            }

            // Drains the ring in random order before the next ring, which leaves the list empty
            // for reuse.
            while (closest.Count > 0)
            {
                var index = Random.Shared.Next(closest.Count);
                yield return closest[index];
                closest.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// True for players and for monsters with a non-empty PetOwner, meaning pets of any player,
    /// allies included.
    /// </summary>
    public bool PvPTarget()
    {
        if (Target == null) return false;

        return Target is PlayerObject || 
               Target is MonsterObject { PetOwner.Length: > 0 };
    }

    /// <summary>
    /// Decides whether automation may attack a map object. Only monsters can pass, so players,
    /// items and everything else are reached only through UserTarget. For monsters the rules run in
    /// order and the first match decides. The user's own pets, AI values 1, 2, 3, 5 and 134, ally
    /// pets and flagged monsters of the listed 12x AI values are rejected. The player's own choice,
    /// unclaimed monsters and monsters without a target are accepted.
    /// </summary>
    public bool IsValidAttackTarget(MapObject target)
    {
        if (target == null) return false;

        if (target.Dead) return false;

        // A target on the user's own tile is rejected; DoMeleeAttack refuses such a target as
        // well.
        if (target.FinalLocation == UserLocation) return false;

        if (target is MonsterObject monster)
        {
            if (Scene.Pets.Any(p => p.Id == monster.Id))
                return false; //Donnt Target If user pet

            switch((int)monster.MonsterInfo.AI)
            {
                case 1:
                case 2:
                case 3:
                case 5:
                case 134:
                    return false;
            }

            if (!string.IsNullOrEmpty(monster.PetOwner) && Scene.IsAllyPet(monster.PetOwner))
                return false;
            
            switch ((int)monster.MonsterInfo.AI)
            {
                case 120:
                case 122:
                case 123:
                case 125:
                case 126:
                    if (monster.Flag)
                        return false;
                    break;
            }

            // A player-chosen monster passes before any ownership check.
            if (target == UserTarget) return true;

            //Unclaimed
            if (monster.OwnerId == 0) return true;

            //Owned by me
            if (monster.OwnerId == User.Id) return false;

            //Combat?
            if (monster.TargetId == 0) return true;

            //Owned by player in group?
            foreach (GroupMember member in Scene.GroupWindow.Members.Items)
            {
                // A monster fighting a group member is accepted, but one owned by a group member
                // is rejected. Members are checked in list order, so the first member matching
                // either rule decides.
                if (monster.TargetId == member.Id) return true;
                if(monster.OwnerId == member.Id) return false;
            }

            // A monster fighting one of the user's pets is accepted. Anything else claimed and
            // fighting someone outside the group falls through to false.
            foreach (ClientPet pet in Scene.Pets)
            {
                if (monster.TargetId == pet.Id) return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts living players on the user's map, and living pets (monsters with a PetOwner) on it
    /// except those with the excluded AI values. All other objects are rejected. Unlike
    /// IsValidAttackTarget, ownership and group membership play no part.
    /// </summary>
    public bool IsValidHelpTarget(MapObject target)
    {
        if (target == null) return false;

        if (target.Dead) return false;
        
        if (target.MapInfo != User.MapInfo) return false;

        if(target is not PlayerObject)
        {
            if (target is MonsterObject monster)
            {
                switch ((int)monster.MonsterInfo.AI)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 5:
                    case 134:
                        return false;
                }
                return !string.IsNullOrEmpty(monster.PetOwner);
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// True when some auto-use magic that the user meets the requirements for and can afford
    /// reaches the target. Only the listed spell types count, so a target reachable only by melee
    /// is never in range by this test. TurnUndead also needs an undead target below the user's
    /// level with MaxHealth of 500 or more or at least half health. Example: MaxHealth 300 and
    /// Health 120 gives 40 percent and is skipped. SoulFireBall and BlindEyes also need enough
    /// amulets.
    /// </summary>
    private bool InAttackRange(MapObject target)
    {
        if (target == null)
        {
            return false;
        }

        foreach (var magic in Scene.Magics)
        {
            if (!magic.AutoUse || !Scene.MeetRequirement(magic.Info) || magic.Cost > User.CurrentMana)
            {
                continue;
            }

            switch (magic.Info.Type)
            {
                case MagicType.Fireball:
                case MagicType.FireBall:
                case MagicType.HellFire:
                case MagicType.ElectricShock:
                case MagicType.FireBang:
                case MagicType.HellLightning:
                case MagicType.IceThrust:
                case MagicType.FlameField:
                case MagicType.Vampirism:
                case MagicType.ExplosiveTalisman:
                case MagicType.FlameDisruptor:
                case MagicType.ThunderStorm:
                case MagicType.EarthFurnace:
                case MagicType.GeoManipulation:
                case MagicType.Poisoning:
                case MagicType.PoisonCloud:
                    {
                        if (Scene.MagicInRange(magic, target.FinalLocation))
                        {
                            return true;
                        }
                    }
                    break;
                case MagicType.TurnUndead:
                    {
                        if (target.Undead && target.Level < User.Level && (target.MaxHealth >= 500 || target.Health * 100 / target.MaxHealth >= 50))
                        {
                            if (Scene.MagicInRange(magic, target.FinalLocation))
                            {
                                return true;
                            }
                        }
                    }
                    break;
                case MagicType.SoulFireBall:
                case MagicType.BlindEyes:
                    {
                        if (Scene.MagicInRange(magic, target.FinalLocation) && HasAmuletAmount(GetAmuletCost(magic.Info.Type)))
                        {
                            return true;
                        }
                    }
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Tries assassin skills in a fixed priority: self buffs, trap, dash, sword, area bursts, drift
    /// attack, then melee. Each skill try returns early while a UserAction is pending, and
    /// TryBasicAttack walks toward the target when it is not adjacent.
    /// </summary>
    private void AssassinProcess()
    {
        if (Target == null)
        {
            return;
        }

        TryAssassinSelfBuff(MagicType.Cloak, BuffType.None);
        TryAssassinSelfBuff(MagicType.Slaying, BuffType.None);
        TryAssassinSelfBuff(MagicType.BladeStorm, BuffType.None);
        TryAssassinSelfBuff(MagicType.FlameSplash, BuffType.FireBurst);
        TryAssassinSelfBuff(MagicType.ExplodingSparrow, BuffType.CrescentSlash);
        TryAssassinSelfBuff(MagicType.CurseSword, BuffType.CrescentSlash);
        TryAssassinTrap();
        TryAssassinFlashDash();
        TryAssassinHeavenlySword();
        TryAssassinFireBurst();
        TryAssassinCrescentSlash();
        TryAssassinHemorrhage();
        TryBasicAttack();
    }

    /// <summary>
    /// Casts a self buff when its auto-use magic is available and usable and no buff of buffType is
    /// shown. For the calls passing BuffType.None, the check looks for a shown buff whose type is
    /// None.
    /// </summary>
    private void TryAssassinSelfBuff(MagicType magicType, BuffType buffType)
    {
        if (UserAction != null)
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == magicType && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.CanUseMagic(magic))
        {
            return;
        }

        if (Scene.BuffWindow.Buffs.Any(x => x.Key.BuffType == buffType))
        {
            return;
        }

        Scene.UseMagic(magic);
    }

    /// <summary>
    /// Skips monsters three or more levels above the user and monsters with MoveSpeed 0. The target
    /// must be within the spell's range.
    /// </summary>
    private void TryAssassinTrap()
    {
        if (Target is not MonsterObject monster || UserAction != null)
        {
            return;
        }

        if (monster.MonsterInfo.Level >= User.Level + 3 || monster.MonsterInfo.MoveSpeed == 0)
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == MagicType.GiantTrap && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.MagicInRange(magic, Target.FinalLocation) || !Scene.CanUseMagic(magic))
        {
            return;
        }

        Scene.UseMagic(magic, Target, Target.FinalLocation);
    }

    /// <summary>
    /// Dashes only when the target is 2 to 4 tiles away.
    /// </summary>
    private void TryAssassinFlashDash()
    {
        if (Target == null || UserAction != null)
        {
            return;
        }

        var distance = UserLocation.Distance(Target.FinalLocation);
        if (distance <= 1 || distance > 4)
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == MagicType.FlashDash && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.CanUseMagic(magic))
        {
            return;
        }

        Scene.UseMagic(magic, Target, Target.FinalLocation);
    }

    /// <summary>
    /// Cast only at targets 1 to 3 tiles away.
    /// </summary>
    private void TryAssassinHeavenlySword()
    {
        if (Target == null || UserAction != null)
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == MagicType.HeavenlySword && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.CanUseMagic(magic))
        {
            return;
        }

        var distance = UserLocation.Distance(Target.FinalLocation);
        if (distance < 1 || distance > 3)
        {
            return;
        }

        Scene.UseMagic(magic, Target, Target.FinalLocation);
    }

    /// <summary>
    /// Cast on the user's own tile when at least two valid monsters stand within two tiles, the
    /// user's tile included. Example: an adjacent target plus one more monster two tiles away gives
    /// 2, so the spell is cast.
    /// </summary>
    private void TryAssassinFireBurst()
    {
        if (Target == null || UserAction != null)
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == MagicType.FireBurst && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.CanUseMagic(magic))
        {
            return;
        }

        var nearby = SearchNearestObject<MonsterObject>(UserLocation, 0, 2).Count(IsValidAttackTarget);
        if (nearby < 2)
        {
            return;
        }

        Scene.UseMagic(magic, null, UserLocation);
    }

    /// <summary>
    /// Needs an adjacent target. Valid monsters are counted on four tiles next to the user, found
    /// by shifting the direction toward the target by -1, 0, 1 and 2 steps. At least two are
    /// needed, so the target alone (a count of 1) is not enough.
    /// </summary>
    private void TryAssassinCrescentSlash()
    {
        if (Target == null || UserAction != null)
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == MagicType.CrescentSlash && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.CanUseMagic(magic))
        {
            return;
        }

        if (UserLocation.Distance(Target.FinalLocation) > 1)
        {
            return;
        }

        var direction = Functions.DirectionFromPoint(UserLocation, Target.FinalLocation);
        var spread = 0;
        for (var i = -1; i <= 2; i++)
        {
            var point = UserLocation.Move(direction.ShiftDirection(i), 1);
            spread += SearchNearestObject<MonsterObject>(point, 0, 0).Count(IsValidAttackTarget);
        }

        if (spread < 2)
        {
            return;
        }

        Scene.UseMagic(magic, Target, Target.FinalLocation);
    }

    /// <summary>
    /// Uses DriftingBlade on an adjacent target, or on one that LargeMonster reports as reachable
    /// through an adjacent linked monster.
    /// </summary>
    private void TryAssassinHemorrhage()
    {
        if (Target == null || UserAction != null)
        {
            return;
        }

        if (UserLocation.Distance(Target.FinalLocation) > 1 && !LargeMonster())
        {
            return;
        }

        var magic = Scene.Magics.FirstOrDefault(m => m.Info != null && m.Info.Type == MagicType.DriftingBlade && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null || !Scene.CanUseMagic(magic))
        {
            return;
        }

        Scene.UseMagic(magic, Target, Target.FinalLocation);
    }

    /// <summary>
    /// Runs warrior skills in priority order against the current target and ends with
    /// TryBasicAttack, which also handles walking to the target.
    /// </summary>
    private void WarriorProcess()
    {
        if (Target != null)
        {
            TryRage();
            TryProtectionField();
            TryFlamingSword();
            TryEntrapment();
            TryLionsRoar();
            TryBladeAvalanche();

            TryBasicAttack();
        }
    }

    /// <summary>
    /// Casts Defiance at the target's tile when no Rage buff is shown.
    /// </summary>
    private void TryRage()
    {
        if (Target == null || UserAction != null) return;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Defiance && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return;

        var hasRageBuff = Scene.BuffWindow.Buffs.Any(x => x.Key.BuffType == BuffType.Rage);
        if (hasRageBuff || !Scene.CanUseMagic(magic)) return;

        Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);
    }

    /// <summary>
    /// Casts Endurance whenever no ProtectionField buff is shown.
    /// </summary>
    private void TryProtectionField()
    {
        if (Target == null || UserAction != null) return;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Endurance && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return;

        var hasProtectionBuff = Scene.BuffWindow.Buffs.Any(x => x.Key.BuffType == BuffType.ProtectionField);
        if (hasProtectionBuff || !Scene.CanUseMagic(magic)) return;

        Scene.UseMagic(magic);
    }

    /// <summary>
    /// Unlike the other warrior tries, this one does not wait for a pending UserAction. It arms the
    /// sword only when it is not already armed (CanFlamingSword), the magic's server cooldown has
    /// passed and the scene's toggle delay is over.
    /// </summary>
    private void TryFlamingSword()
    {
        if (Target == null) return;

        // FlamingSword condition
        var flamingSwordMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FlamingSword && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (flamingSwordMagic != null && !Scene.CanFlamingSword && !(Scene.Envir.ServerTime < flamingSwordMagic.NextCastTime) && !(GameTime < Scene.ToggleTime))
        {
            Scene.UseMagic(flamingSwordMagic);
        }
    }

    /// <summary>
    /// Blunder is used on mobile monsters less than five levels above the user and within spell
    /// range. Example: at user level 40, monster levels up to 44 qualify.
    /// </summary>
    private void TryEntrapment()
    {
        if (Target is not MonsterObject monster || UserAction != null) return;

        // Entrapment condition
        if (monster.MonsterInfo.Level >= User.Level + 5 || monster.MonsterInfo.MoveSpeed == 0) return;

        var entrapmentMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Blunder && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (entrapmentMagic == null || !Scene.MagicInRange(entrapmentMagic, Target.FinalLocation) || !Scene.CanUseMagic(entrapmentMagic)) return;

        Scene.UseMagic(entrapmentMagic, Target, Target.FinalLocation);
    }

    /// <summary>
    /// RedDragonfruit is cast when at least three other valid monsters within two tiles are below
    /// the user's level plus four. Monsters that the sweeps checked by CanHalfMoon and
    /// CanCrossHalfMoon would already hit are not counted.
    /// </summary>
    private void TryLionsRoar()
    {
        if (Target == null || UserAction != null) return;

        // LionsRoar condition
        var lionsRoarMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.RedDragonfruit && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (lionsRoarMagic == null) return;

        var nearby = 0;
        foreach (var monster in SearchNearestObject<MonsterObject>(UserLocation, 1, 2))
        {
            if (monster != Target && IsValidAttackTarget(monster) && monster.MonsterInfo.Level < User.Level + 4 && !CanHalfMoon(monster) && !CanCrossHalfMoon(monster))
                nearby++;
        }

        if (nearby >= 3 && Scene.CanUseMagic(lionsRoarMagic))
        {
            Scene.UseMagic(lionsRoarMagic);
        }
    }

    /// <summary>
    /// SapphireCrystallite is cast toward the target when enough valid monsters lie in its path,
    /// and then it is blocked for 5 seconds. The base count covers the 3x3 block centred two tiles
    /// toward the target.
    /// </summary>
    private void TryBladeAvalanche()
    {
        if (Target == null || UserAction != null || GameTime < NextBladeAvalancheTime) return;

        // BladeAvalanche condition
        var bladeAvalancheMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.SapphireCrystallite && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (bladeAvalancheMagic == null) return;

        var direction = UserLocation.DirectionFromPoint(Target.FinalLocation);

        var size = SearchNearestObject<MonsterObject>(UserLocation.Move(direction, 2), 0, 1).Count(IsValidAttackTarget);

        // For direction values 2, 4 and 6, (d - 1) % 2 is 1; for 0, C# gives -1. In those cases
        // the tiles one and two steps along each neighbouring direction are added, four more
        // tiles. At least four monsters are required in total.
        if (((int)direction - 1) % 2 == 1)
        {
            for (var i = -1; i <= 1; i += 2)
            {
                var newDirection = direction.ShiftDirection(i);
                size += SearchNearestObject<MonsterObject>(UserLocation.Move(newDirection, 1), 0, 0).Count(IsValidAttackTarget);
                size += SearchNearestObject<MonsterObject>(UserLocation.Move(newDirection, 2), 0, 0).Count(IsValidAttackTarget);
            }
        }

        if (size >= 4 && Scene.CanUseMagic(bladeAvalancheMagic))
        {
            Scene.UseMagic(bladeAvalancheMagic, null, Target.FinalLocation);
            NextBladeAvalancheTime = GameTime.AddSeconds(5);
        }
    }

    /// <summary>
    /// True when KillStep is set to auto-use and the monster stands on a tile next to the user
    /// reached by shifting the direction between target and user by -1, 1 or 2 steps. Shift 0 is
    /// skipped.
    /// </summary>
    private bool CanHalfMoon(MonsterObject monster)
    {
        if (Target == null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.KillStep);
        if (magic == null) return false;

        if (!magic.AutoUse) return false;

        var direction = Target.FinalLocation.DirectionFromPoint(UserLocation);
        for (var i = -1; i <= 2; i++)
        {
            if (i == 0) continue;
            if (User.FinalLocation.Move(direction.ShiftDirection(i), 1) == monster.FinalLocation) return true;
        }

        return false;
    }

    /// <summary>
    /// True for any monster adjacent to the user while DiagonalStrikes is set to auto-use.
    /// </summary>
    private bool CanCrossHalfMoon(MonsterObject monster)
    {
        if (Target == null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.DiagonalStrikes);
        if (magic == null) return false;

        if (!magic.AutoUse) return false;

        return monster.FinalLocation.Distance(UserLocation) == 1;
    }

    /// <summary>
    /// Tries wizard spells in priority order and tracks whether any was used. Because |= on bool
    /// evaluates every call, all tries run each tick and later ones bail out on their own
    /// conditions. The || on the field-spell line tries Repulsion only when no field spell was
    /// used. Melee follows the spells. If nothing was used, TryWizardFallBack gets a chance. A
    /// spell used without melee clears the walk request and may start a retreat.
    /// </summary>
    private void WizardProcess()
    {
        var usedMagic = false;

        var canKeepDistance = true;

        usedMagic |= TryMagicShield();
        usedMagic |= TryMirroring();
        usedMagic |= TryMeteorStrike();
        usedMagic |= TryBlizzard();
        usedMagic |= TryFlameFieldOrThunderStorm() || TryRepulsion();
        usedMagic |= TryTurnUndead();
        usedMagic |= TryHellFireOrLightning();
        usedMagic |= TryFireBangOrIceStorm();
        usedMagic |= TryVampirism();
        usedMagic |= TryThunderBoltOrFlameDisruptor();
        usedMagic |= TryBasicSingleTarget();

        var attacked = TryBasicAttack();

        if (!usedMagic)
        {
            usedMagic |= TryWizardFallBack(out var canWalkAround);

            // if we can't use magic AND we can't walk around, we're basically broken, so just sit there and attack
            if (!canWalkAround)
            {
                canKeepDistance = false;
            }
        }

        // FlameField and ThunderStorm are cast only within two tiles of the target. Keeping
        // distance is therefore turned off whenever such an auto-use magic exists, even if it was
        // not cast this tick.
        foreach (var magic in Scene.Magics)
        {
            switch (magic.Info.Type)
            {
                case MagicType.FlameField:
                case MagicType.ThunderStorm:
                    if (magic.AutoUse && Scene.MeetRequirement(magic.Info))
                    {
                        canKeepDistance = false;
                    }
                    break;
            }
        }

        // if we used a spell but didn't melee, keep our distance
        if (usedMagic && !attacked && canKeepDistance)
        {
            ClearTargetLocation();
            TryRunAway();
        }
    }

    /// <summary>
    /// Casts MagicShield when no such buff is shown. It returns true once the magic is eligible,
    /// even if CanUseMagic refuses the cast this tick, so the caller counts it as used. Most wizard
    /// and taoist tries follow the same pattern.
    /// </summary>
    private bool TryMagicShield()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.MagicShield && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Scene.BuffWindow.Buffs.Any(x => x.Key.BuffType == BuffType.MagicShield)) return false;

        if(Scene.CanUseMagic(magic))
            Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);

        return true;
    }

    /// <summary>
    /// Needs at least half mana by integer percentage (example: 450 of 1000 gives 45 and is
    /// skipped) and no pet with AI 13 already present.
    /// </summary>
    private bool TryMirroring()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (User.CurrentMana * 100 / User.Stats[StatType.MaxMP] < 50) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Mirroring && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Scene.Pets.Any(x => (int)x.Monster.AI == 13)) return false;

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);

        return true;
    }

    /// <summary>
    /// Targets an adjacent mobile target below the user's level, at most once every 5 seconds. It
    /// returns false when the tile two steps from the user toward the target is a wall or blocked.
    /// </summary>
    private bool TryRepulsion()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (GameTime < NextRepulsionTime) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Repulsion && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Target.Level < Scene.User.Level && Target is not MonsterObject { MonsterInfo.MoveSpeed: 0 } && UserLocation.InRange(Target.FinalLocation, 1))
        {
            if (Scene.IsBlockingOrWall(UserLocation.Move(UserLocation.DirectionFromPoint(Target.FinalLocation), 2))) return false;

            if (Scene.CanUseMagic(magic))
            {
                Scene.UseMagic(magic, null, Target.FinalLocation);
                NextRepulsionTime = GameTime.AddSeconds(5);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// ThunderStorm is preferred, with FlameField as the fallback. FlameField also needs an undead
    /// target and at least two valid undead monsters one to two tiles from the user; the target
    /// counts if it is that close. The spell is cast only when the target is within two tiles.
    /// Otherwise a walk request toward it is set and false is returned, so other spells may still
    /// run.
    /// </summary>
    private bool TryFlameFieldOrThunderStorm()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var flameFieldMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FlameField && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        var thunderStormMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.ThunderStorm && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ?? flameFieldMagic;
        if (thunderStormMagic == null) return false;

        // if we can only cast flamefield, don't use it if not undead
        if (thunderStormMagic == flameFieldMagic && !Target.Undead) return false;

        if (thunderStormMagic == flameFieldMagic)
        {
            var nearby = 0;
            foreach (var monster in SearchNearestObject<MonsterObject>(UserLocation, 1, 2))
            {
                if (IsValidAttackTarget(monster) && monster.Undead)
                {
                    nearby++;
                    if (nearby >= 2)
                    {
                        break;
                    }
                }
            }

            if (nearby < 2)
            {
                return false;
            }
        }

        if (!UserLocation.InRange(Target.FinalLocation, 2))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if (Scene.CanUseMagic(thunderStormMagic)) Scene.UseMagic(thunderStormMagic, null, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Same eligibility as in InAttackRange: undead, below the user's level, and either MaxHealth
    /// of at least 500 or health of 50 percent or more. When out of range, a walk request toward
    /// the target is set instead.
    /// </summary>
    private bool TryTurnUndead()
    {
        if (Target == null) return false;

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.TurnUndead && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (!Target.Undead) return false;
        if (Target.Level >= User.Level) return false;
        if (Target.MaxHealth < 500 && Target.Health * 100 / Target.MaxHealth < 50) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, Target, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Casts GeoManipulation at the target's tile. When out of range, it sets a walk request and
    /// returns false.
    /// </summary>
    private bool TryMeteorStrike()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.GeoManipulation && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Same pattern with EarthFurnace.
    /// </summary>
    private bool TryBlizzard()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.EarthFurnace && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Used only when the user's health is at 80 percent or less by integer percentage. Example:
    /// 850 of 1000 gives 85, so it is skipped.
    /// </summary>
    private bool TryVampirism()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Vampirism && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (User.Health * 100 / User.MaxHealth > 80) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }
        
        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, Target, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Against non-undead targets FlameDisruptor is preferred, and against undead ElectricShock.
    /// Each falls back to the other when it is unavailable.
    /// </summary>
    private bool TryThunderBoltOrFlameDisruptor()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var electricShockMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.ElectricShock && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        var flameDisruptorMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FlameDisruptor && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        var magic = (!Target.Undead ? (flameDisruptorMagic ?? electricShockMagic) : (electricShockMagic ?? flameDisruptorMagic));
        if (magic == null) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, Target, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Needs the target on a straight line from the user. HellLightning is preferred, with range 7;
    /// HellFire has range 4. Valid monsters on tiles 1 to range-1 along that line are counted, and
    /// at least two are needed. Example: HellFire counts tiles 1, 2 and 3.
    /// </summary>
    private bool TryHellFireOrLightning()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (!UserLocation.InLine(Target.FinalLocation)) return false;

        var hellFireMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.HellFire && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        var hellLightningMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.HellLightning && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ?? hellFireMagic;
        if (hellLightningMagic == null) return false;

        var range = hellLightningMagic == hellFireMagic ? 4 : 7;

        if (!UserLocation.InRange(Target.FinalLocation, range)) return false;

        var direction = UserLocation.DirectionFromPoint(Target.FinalLocation);
        var size = 0;
        for (var i = 1; i < range; i++)
            size += SearchNearestObject<MonsterObject>(UserLocation.Move(direction, i), 0, 0).Count(IsValidAttackTarget);

        if(size < 2) return false;

        if(Scene.CanUseMagic(hellLightningMagic)) Scene.UseMagic(hellLightningMagic, null, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// ExplosiveTalisman is preferred over FireBang. The count covers rings 1 and 2 around the
    /// target, so the target itself is not counted and three other valid monsters are needed.
    /// Counting stops at three.
    /// </summary>
    private bool TryFireBangOrIceStorm()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var fireBangMagic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.ExplosiveTalisman && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ?? Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FireBang && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (fireBangMagic == null) return false;
        
        var size = 0;
        foreach (var monster in SearchNearestObject<MonsterObject>(Target.FinalLocation, 1, 2))
        {
            if (IsValidAttackTarget(monster))
            {
                size++;
                if (size >= 3)
                    break;
            }
        }

        if (size < 3) return false;

        if (!Scene.MagicInRange(fireBangMagic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if(Scene.CanUseMagic(fireBangMagic)) Scene.UseMagic(fireBangMagic, null, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Single-target fallback, in this order of preference: IceThrust, Vampirism, FireBall, then
    /// Fireball.
    /// </summary>
    private bool TryBasicSingleTarget()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.IceThrust && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ??
                    Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Vampirism && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ??
                    Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FireBall && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ??
                    Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Fireball && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, Target, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// Last-resort casts, used when no other wizard spell was used. Field spells within two tiles
    /// (FlameField only on undead) leave runAway false, so WizardProcess will not keep its
    /// distance. The line spells and the area burst set it to true. If the area burst is out of
    /// range, a walk request is set and false is returned.
    /// </summary>
    private bool TryWizardFallBack(out bool runAway)
    {
        runAway = false;

        if (Target == null || UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FlameField && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (Target.Undead && magic != null && UserLocation.InRange(Target.FinalLocation, 2))
        {
            if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);
            return true;
        }

        magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.ThunderStorm && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic != null && UserLocation.InRange(Target.FinalLocation, 2))
        {
            if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);
            return true;
        }

        if (UserLocation.InLine(Target.FinalLocation))
        {
            magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.HellLightning && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
            if (magic != null && UserLocation.InRange(Target.FinalLocation, 7))
            {
                if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);
                runAway = true;
                return true;
            }

            magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.HellFire && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
            if (magic != null && UserLocation.InRange(Target.FinalLocation, 4))
            {
                if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);
                runAway = true;
                return true;
            }
        }

        magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.ExplosiveTalisman && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ??
                Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.FireBang && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if(Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);

        runAway = true;
        return true;
    }

    /// <summary>
    /// Picks a tile to flee to when kiting is enabled, sets it as the walk request and marks
    /// RunningAway. RunningAway is reset first, so a tick without a usable tile ends an earlier
    /// retreat. If the user cannot move, the previous state is kept.
    /// </summary>
    private void TryRunAway()
    {
        if (!User.CanMove)
            return;

        RunningAway = false;

        if (!Scene.AutoSettingsWindow.KiteMonsters)
            return;

        var threats = GetFleeThreats().ToList();

        if (threats.Count == 0)
        {
            ClearTargetLocation();
            return;
        }

        // The main threat is ranked: higher-level monsters first, then those targeting the user,
        // then the nearest by TotalDistance.
        var threat = threats.OrderByDescending(m => m.MonsterInfo.Level > User.Level).ThenByDescending(m => m.TargetId == User.Id).ThenBy(m => m.FinalLocation.TotalDistance(UserLocation)).First();
        var threatPoint = threat.FinalLocation;

        var poss = new List<Point>();
        // Candidates are the 17x17 tiles within 8 of the user. Excluded are the user's tile,
        // walls, blocked tiles, doors, tiles with a DangerousMonster within three tiles, and tiles
        // near a higher-level monster.
        for (int y = UserLocation.Y - 8; y <= UserLocation.Y + 8; y++)
        {
            for (int x = UserLocation.X - 8; x <= UserLocation.X + 8; x++)
            {
                Point p = new Point(x, y);
                if (p == UserLocation || Scene.PathFinder.IsWall(MapData, p) || Scene.PathFinder.IsObjectBlocking(MapData, p) || MapData.HasDoor(User.MapInfo, p.X, p.Y))
                    continue;

                if (IsDangerous(p))
                    continue;

                if (HasHigherLevelThreatNear(p))
                    continue;

                poss.Add(p);
            }
        }

        // no valid spot right now
        if (poss.Count == 0)
        {
            // RunningAway stays false and any earlier walk request is left unchanged.
            return;
        }

        // prefer not to run back into agro range
        var agroPoss = poss.Where(x => !WillAgro(x)).ToList();
        // If every candidate would draw aggro, all of them stay eligible rather than none.
        if (agroPoss.Count > 0)
        {
            poss = agroPoss;
        }

        // The ideal spot lies 8 tiles from the threat along the approximate direction from the
        // threat toward the user. Candidates are sorted by distance to that spot; on a tie, the
        // one farther from the threat comes first.
        var optimal = threatPoint.Move(Functions.ApproximateDirectionFromPoint(threatPoint, UserLocation), 8);
        poss.Sort((x1, x2) =>
        {
            var optDist = optimal.TotalDistance(x1);
            var optDistOther = optimal.TotalDistance(x2);

            if (optDist != optDistOther)
                return optDist.CompareTo(optDistOther);

            // if they're the same distance from the spot we want, prefer the one with more space from the threat
            optDist = threatPoint.TotalDistance(x1);
            return threatPoint.TotalDistance(x2).CompareTo(optDist);
        });

        TargetLocation = poss[0];
        TargetMapInfo = User.MapInfo;
        HasLocation = true;
        RunningAway = true;
        return;
    }

    /// <summary>
    /// Lazily filters every visible map object down to the monsters IsFleeThreat accepts.
    /// </summary>
    private IEnumerable<MonsterObject> GetFleeThreats()
    {
        foreach (var ob in Scene.MapControl.Objects)
        {
            if (ob is MonsterObject monster && IsFleeThreat(monster))
                yield return monster;
        }
    }

    /// <summary>
    /// Ignores dead monsters, monsters on other maps, pets and the excluded AI values. A monster
    /// targeting the user is a threat within 8 tiles if it outlevels the user, otherwise within 3.
    /// A higher-level monster is also a threat within the larger of 4 and its view range, even when
    /// it is not targeting the user. Example: for a level 30 user, a level 25 monster targeting at
    /// 4 tiles is no threat, but at 3 tiles it is.
    /// </summary>
    private bool IsFleeThreat(MonsterObject monster)
    {
        if (monster.Dead || monster.MapInfo != User.MapInfo)
            return false;

        if (!string.IsNullOrEmpty(monster.PetOwner))
            return false;

        switch ((int)monster.MonsterInfo.AI) // fleeing is useless for these; they'll either follow us forever or they're peaceful
        {
            case 4:
            case 50:
            case 51:
            case 55:
                return false;
        }

        switch ((int)monster.MonsterInfo.AI) // ignore monsters that can't see us, and that we won't provoke
        {
            case 1:
            case 2:
                return false;
        }

        var higherLevel = monster.MonsterInfo.Level > User.Level;

        var targetingUser = monster.TargetId == User.Id;
        var shouldFlee = targetingUser && monster.FinalLocation.InRange(UserLocation, higherLevel ? 8 : 3);

        if (higherLevel && monster.FinalLocation.InRange(UserLocation, Math.Max(4, monster.MonsterInfo.ViewRange)))
            shouldFlee = true;

        return shouldFlee;
    }


    /// <summary>
    /// True when a living non-pet monster above the user's level, other than AI 50, 51 or 55, is
    /// within three tiles of location.
    /// </summary>
    private bool HasHigherLevelThreatNear(Point location)
    {
        foreach (MonsterObject monster in SearchNearestObject<MonsterObject>(location, 0, 3))
        {
            if (!monster.Dead && string.IsNullOrEmpty(monster.PetOwner) &&
                monster.MonsterInfo.Level > User.Level &&
                (int)monster.MonsterInfo.AI != 50 && (int)monster.MonsterInfo.AI != 51 && (int)monster.MonsterInfo.AI != 55)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Decides whether a monster makes a nearby tile a poor place to flee to. Higher-level monsters
    /// and monsters targeting the user always count. Among the rest, only those with no target at
    /// all count, so a monster busy with someone else is ignored.
    /// </summary>
    private bool DangerousMonster(MonsterObject monster)
    {
        if (monster.Dead || monster.MapInfo != User.MapInfo || !string.IsNullOrEmpty(monster.PetOwner))
            return false;

        switch ((int)monster.MonsterInfo.AI)
        {
            case 50:
            case 51:
            case 55:
            case 1:
            case 2:
                return false;
        }

        if (monster.MonsterInfo.Level > User.Level)
        {
            return true;
        }

        // includes things nearby (already aggro'd on us), or that are coming for us
        if (monster.TargetId == User.Id)
        {
            return true;
        }

        // generic mobs that haven't aggro'd on us yet, ignore
        switch ((int)monster.MonsterInfo.AI)
        {
            case 50:
            case 51:
                return false;
        }

        // mobs that have seen someone but likely HAVEN'T chosen a target yet
        if (monster.TargetId == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A tile counts as dangerous when any monster within three tiles of it passes
    /// DangerousMonster.
    /// </summary>
    private bool IsDangerous(Point location)
    {
        foreach (MonsterObject monster in SearchNearestObject<MonsterObject>(location, 0, 3))
        {
            if (DangerousMonster(monster))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Tells whether standing at location would put the user inside the view range of an idle
    /// monster on the user's map. Monsters that already have a target are skipped.
    /// </summary>
    public bool WillAgro(Point location)
    {
        foreach (var mapObj in Scene.MapControl.Objects)
        {
            if (mapObj.MapInfo != User.MapInfo ||
                mapObj is not MonsterObject monster)
                continue;

            if (monster.Dead)
                continue;

            if (!string.IsNullOrEmpty(monster.PetOwner))
                return false;

            if (monster.TargetId != 0)
                continue;

            var viewRange = monster.MonsterInfo.ViewRange;
            switch ((int)monster.MonsterInfo.AI)
            {
                case 120:
                case 122:
                case 123:
                case 125:
                case 126:
                    if (monster.Flag)
                    {
                        // Flagged monsters of these AI values are treated as seeing only three
                        // tiles.
                        viewRange = 3;
                    }
                    break;
                case (int)MonsterAI.GuardMob:
                case (int)MonsterAI.NPC:
                case (int)MonsterAI.Mob:
                case (int)MonsterAI.RacialMonster:
                case (int)MonsterAI.Pet:
                    return false;
            }

            if (monster.FinalLocation.InRange(location, viewRange))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Without a target, only healing is attempted. With one, spells are tried in priority order
    /// using |=, so every try runs and each bails on its own conditions; melee follows. The order
    /// is hiding, healing, poison cloud, summons, buffs, poisoning, then damage. As with the
    /// wizard, a spell used without melee clears the walk request and may start a retreat.
    /// </summary>
    private void TaoistProcess()
    {
        var usedSpell = false;

        if (Target == null)
        {
            TryMassHealing();
            TryHealing();

            return;
        }

        usedSpell |= TryHiding();
        usedSpell |= TryMassHiding();
        usedSpell |= TryMassHealing();
        usedSpell |= TryHealing();
        usedSpell |= TryPoisonCloud();
        usedSpell |= TrySummonHolyDeva();
        usedSpell |= TrySummonShinsu();
        usedSpell |= TrySummonSkeleton();
        usedSpell |= TrySoulShield();
        usedSpell |= TryBlessedArmour();
        usedSpell |= TryUltimateEnhancer();
        usedSpell |= TryPoisoning();
        usedSpell |= TryPlagueOrSoulFireBall();

        var attacked = TryBasicAttack();

        // if we used a spell but didn't melee, keep our distance
        if (usedSpell && !attacked)
        {
            ClearTargetLocation();
            TryRunAway();
        }
    }

    /// <summary>
    /// Skips AI 55 targets and waits for the magic's server cooldown. It does not stack: a
    /// PoisonCloud spell object within one tile of the target blocks a new cast. Five amulets are
    /// required; when short, an amulet equip is requested and false returned.
    /// </summary>
    private bool TryPoisonCloud()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (Target is MonsterObject { MonsterInfo: not null } targetMonster && (int)targetMonster.MonsterInfo.AI == 55) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.PoisonCloud && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Scene.Envir.ServerTime < magic.NextCastTime) return false;

        foreach (var spell in SearchNearestObject<SpellObject>(Target.FinalLocation, 0, 1))
        {
            if (spell.Image == SpellImage.PoisonCloud) return false;
        }

        if (!HasAmuletAmount(GetAmuletCost(MagicType.PoisonCloud)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.PoisonCloud));
            return false;
        }

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target.FinalLocation);

        return true;
    }

    /// <summary>
    /// BattleCry is aimed with GetBestLocation over injured allies: those at 80 percent health or
    /// less without a Healing buff. The user is always considered; pets and other group members
    /// count only when within spell range. A cast starts the shared 3-second NextHealingTime.
    /// </summary>
    private bool TryMassHealing()
    {
        if (GameTime < NextHealingTime) return false;

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.BattleCry && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        var points = new List<Point>();

        if (User.MaxHealth > 0 && User.CurrentHealth * 100 / User.MaxHealth <= 80 && !User.VisibleBuffs.Contains(Shared.Enums.BuffType.Healing))
        {
            points.Add(UserLocation);
        }

        foreach (var pet in Scene.Pets)
        {
            var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == pet.Id);
            if (target is null) continue;

            if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

            if (target.MaxHealth > 0 && target.Health * 100 / target.MaxHealth <= 80 && !target.VisibleBuffs.Contains(Shared.Enums.BuffType.Healing))
            {
                points.Add(target.FinalLocation);
            }
        }

        foreach (var member in Scene.GroupWindow.Members.Items)
        {
            if (member.Id != Scene.User.Id)
            {
                var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == member.Id);
                if (target is null) continue;

                if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

                if (target.MaxHealth > 0 && target.Health * 100 / target.MaxHealth <= 80 && !target.VisibleBuffs.Contains(Shared.Enums.BuffType.Healing))
                {
                    points.Add(target.FinalLocation);
                }
            }
        }

        // Range 1 gives a 3x3 area and minCount 2 needs two covered allies, so a single injured
        // ally falls through to TryHealing.
        var location = GetBestLocation(UserLocation, 8, 1, 2, points);
        if (location == default) return false;

        if (Scene.CanUseMagic(magic))
        {
            Scene.UseMagic(magic, null, location);
            NextHealingTime = GameTime.AddSeconds(3);
        }

        return true;
    }

    /// <summary>
    /// Collects the user and the in-range pets and group members without ElementalBarrier, then
    /// aims at the best 7x7 area covering at least one of them. A cast blocks further tries for 20
    /// seconds.
    /// </summary>
    private bool TrySoulShield()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (GameTime < SoulShieldTime) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.SoulShield && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        var points = new List<Point>();

        if (!User.VisibleBuffs.Contains(Shared.Enums.BuffType.ElementalBarrier))
        {
            points.Add(UserLocation);
        }

        // The amulet check comes after the user's own point is added but before allies are
        // scanned. With too few amulets, an equip request is made instead.
        if (!HasAmuletAmount(GetAmuletCost(MagicType.SoulShield)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.SoulShield));
            return false;
        }

        foreach (var pet in Scene.Pets)
        {
            var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == pet.Id);
            if (target is null) continue;

            if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

            if (!target.VisibleBuffs.Contains(Shared.Enums.BuffType.ElementalBarrier))
            {
                points.Add(target.FinalLocation);
            }
        }

        foreach (var member in Scene.GroupWindow.Members.Items)
        {
            if (member.Id != Scene.User.Id)
            {
                var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == member.Id);
                if (target is null) continue;

                if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

                if (!target.VisibleBuffs.Contains(Shared.Enums.BuffType.ElementalBarrier))
                {
                    points.Add(target.FinalLocation);
                }
            }
        }

        var location = GetBestLocation(UserLocation, 8, 3, 1, points);
        if (location == default) return false;

        if (Scene.CanUseMagic(magic))
        {
            Scene.UseMagic(magic, null, location);
            SoulShieldTime = GameTime.AddSeconds(20);
        }

        return true;
    }

    /// <summary>
    /// Same as TrySoulShield, but for BlessedArmour and the Endurance buff.
    /// </summary>
    private bool TryBlessedArmour()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (GameTime < BlessedArmourTime) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.BlessedArmour && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        var points = new List<Point>();

        if (!User.VisibleBuffs.Contains(Shared.Enums.BuffType.Endurance))
        {
            points.Add(UserLocation);
        }

        if (!HasAmuletAmount(GetAmuletCost(MagicType.BlessedArmour)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.BlessedArmour));
            return false;
        }

        foreach (var pet in Scene.Pets)
        {
            var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == pet.Id);
            if (target is null) continue;

            if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

            if (!target.VisibleBuffs.Contains(Shared.Enums.BuffType.Endurance))
            {
                points.Add(target.FinalLocation);
            }
        }

        foreach (var member in Scene.GroupWindow.Members.Items)
        {
            if (member.Id != Scene.User.Id)
            {
                var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == member.Id);
                if (target is null) continue;

                if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

                if (!target.VisibleBuffs.Contains(Shared.Enums.BuffType.Endurance))
                {
                    points.Add(target.FinalLocation);
                }
            }
        }

        var location = GetBestLocation(UserLocation, 8, 3, 1, points);
        if (location == default) return false;

        if (Scene.CanUseMagic(magic))
        {
            Scene.UseMagic(magic, null, location);
            BlessedArmourTime = GameTime.AddSeconds(20);
        }

        return true;
    }

    /// <summary>
    /// ElementalSuperiority is cast when the user or any visible pet or group member lacks
    /// MagicResistance. Allies are not range-checked, and the spell is aimed at the target's tile
    /// rather than at a best location. Two amulets are needed, and a cast blocks further tries for
    /// 20 seconds.
    /// </summary>
    private bool TryUltimateEnhancer()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (GameTime < UltimateEnhancerTime) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.ElementalSuperiority && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        var points = new List<Point>();

        if (!User.VisibleBuffs.Contains(Shared.Enums.BuffType.MagicResistance))
        {
            points.Add(UserLocation);
        }

        if (!HasAmuletAmount(GetAmuletCost(MagicType.ElementalSuperiority)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.ElementalSuperiority));
            return false;
        }

        foreach (var pet in Scene.Pets)
        {
            var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == pet.Id);
            if (target is null) continue;

            if (target.VisibleBuffs.Contains(Shared.Enums.BuffType.MagicResistance))
            {
                continue;
            }

            points.Add(target.FinalLocation);
        }

        foreach (var member in Scene.GroupWindow.Members.Items)
        {
            if (member.Id != Scene.User.Id)
            {
                var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == member.Id);
                if (target is null) continue;

                if (target.VisibleBuffs.Contains(Shared.Enums.BuffType.MagicResistance))
                {
                    continue;
                }
                points.Add(target.FinalLocation);
            }
        }

        if (points.Count <= 0)
        {
            return false;
        }

        if (Scene.CanUseMagic(magic))
        {
            Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);
            UltimateEnhancerTime = GameTime.AddSeconds(20);
        }

        return true;
    }

    /// <summary>
    /// Heals one ally at 80 percent health or less without a Healing buff, checked in this order:
    /// the user, then pets, then group members in spell range. The first match is healed and the
    /// shared NextHealingTime moves 3 seconds ahead. The user's own heal is sent without a target
    /// object, at the target's tile when a target exists.
    /// </summary>
    private bool TryHealing()
    {
        if (GameTime < NextHealingTime) return false;

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Heal && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (User.MaxHealth > 0 && User.CurrentHealth * 100 / User.MaxHealth <= 80 && !User.VisibleBuffs.Contains(Shared.Enums.BuffType.Healing))
        {
            if (Scene.CanUseMagic(magic))
            {
                Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);
                NextHealingTime = GameTime.AddSeconds(3);
            }

            return true;
        }

        foreach (var pet in Scene.Pets)
        {
            var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == pet.Id);
            if (target is null) continue;

            if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

            if (target.MaxHealth > 0 && target.Health * 100 / target.MaxHealth <= 80 && !target.VisibleBuffs.Contains(Shared.Enums.BuffType.Healing))
            {
                if (Scene.CanUseMagic(magic))
                {
                    Scene.UseMagic(magic, target, target.FinalLocation);
                    NextHealingTime = GameTime.AddSeconds(3);
                }

                return true;
            }
        }

        foreach (var member in Scene.GroupWindow.Members.Items)
        {
            if (member.Id != Scene.User.Id)
            {
                var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == member.Id);
                if (target is null) continue;

                if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

                if (target.MaxHealth > 0 && target.Health * 100 / target.MaxHealth <= 80 && !target.VisibleBuffs.Contains(Shared.Enums.BuffType.Healing))
                {
                    if (Scene.CanUseMagic(magic))
                    {
                        Scene.UseMagic(magic, target, target.FinalLocation);
                        NextHealingTime = GameTime.AddSeconds(3);
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Uses Poisoning with whichever poison is equipped. It skips AI 55 targets and small, weak
    /// ones: MaxHealth under 400 with health under 30 percent (example: 100 of 350 gives 28, so it
    /// is skipped). With no poison equipped, an equip is requested and false returned.
    /// </summary>
    private bool TryPoisoning()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (Target is MonsterObject { MonsterInfo: not null } targetMonster && (int)targetMonster.MonsterInfo.AI == 55) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Poisoning && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Target.MaxHealth < 400 && Target.Health * 100 / Target.MaxHealth < 30) return false;

        var poison = GetEquippedPoison();
        if (poison == null)
        {
            EnsurePoisonEquipped();
            return false;
        }

        // DecreaseDefence and DecreaseMagicDefence poisons are skipped when the target already
        // shows the matching effect. The Slowness case is skipped only when both of those effects
        // are present. Any other effect requests a different poison.
        switch (poison.Info.Effect)
        {
            case ItemEffect.DecreaseDefencePoison:
                if (Target.Poisons.Any(x => x == PoisonType.DecreaseDefence))
                {
                    return false;
                }
                break;
            case ItemEffect.DecreaseMagicDefencePoison:
                if (Target.Poisons.Any(x => x == PoisonType.DecreaseMagicDefence))
                {
                    return false;
                }
                break;
            case ItemEffect.SlownessPoison:
                if (Target.Poisons.Any(x => x == PoisonType.DecreaseMagicDefence) && Target.Poisons.Any(x => x == PoisonType.DecreaseDefence))
                {
                    return false;
                }
                break;
            default:
                EnsurePoisonEquipped();
                return false;
        }

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if (Scene.CanUseMagic(magic))
        {
            Scene.UseMagic(magic, Target, Target.FinalLocation);
            // Remembered so that EnsurePoisonEquipped restocks the same kind first.
            LastPoisonType = poison.Info.Effect;
        }

        return true;
    }

    /// <summary>
    /// BlindEyes is preferred over SoulFireBall, and the amulet cost depends on which was chosen (2
    /// or 1). BlindEyes is cast at the tile without a target object; SoulFireBall is cast at the
    /// target.
    /// </summary>
    private bool TryPlagueOrSoulFireBall()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.BlindEyes && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana)) ?? Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.SoulFireBall && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        var amuletCost = GetAmuletCost(magic.Info.Type);
        if(!HasAmuletAmount(amuletCost)) 
        { 
            EnsureAmuletEquipped(amuletCost);
            return false;
        }

        if (!Scene.MagicInRange(magic, Target.FinalLocation))
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return false;
        }

        if(Scene.CanUseMagic(magic))
        {
            if(magic.Info.Type == MagicType.BlindEyes)
                Scene.UseMagic(magic, null, Target.FinalLocation);
            else
                Scene.UseMagic(magic, Target, Target.FinalLocation);
        }

        return true;
    }

    /// <summary>
    /// Pet limits: with fewer than two pets a summon is allowed, with exactly two the user needs
    /// level 45, and with three or more none is allowed. Example: two pets at level 44 blocks the
    /// summon. A pet with AI 11 already present also blocks it, and five amulets are required.
    /// </summary>
    private bool TrySummonShinsu()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.SummonShinsu && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Scene.Pets.Count >= 2)
        {
            if (User.Level < 45)
                return false;

            if (Scene.Pets.Count >= 3)
                return false;
        }

        //If pet already on Mapcontrol skip
        if (Scene.Pets.Any(x => (int)x.Monster.AI == 11))
            return false;

        if (!HasAmuletAmount(GetAmuletCost(MagicType.SummonShinsu)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.SummonShinsu));
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);
        return true;
    }
    /// <summary>
    /// Same rules as TrySummonShinsu, keyed on AI 12.
    /// </summary>
    private bool TrySummonHolyDeva()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.SummonHolyDeva && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (Scene.Pets.Count >= 2)
        {
            if (User.Level < 45)
                return false;

            if (Scene.Pets.Count >= 3)
                return false;
        }

        //If pet already on Mapcontrol skip
        if (Scene.Pets.Any(x => (int)x.Monster.AI == 12))
            return false;

        if (!HasAmuletAmount(GetAmuletCost(MagicType.SummonHolyDeva)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.SummonHolyDeva));
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);
        return true;
    }

    /// <summary>
    /// Same pet limits, keyed on AI 10 and needing one amulet. Here the existing-pet check runs
    /// before the count check.
    /// </summary>
    private bool TrySummonSkeleton()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.SummonSkeleton && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        //If pet already on Mapcontrol skip
        if (Scene.Pets.Any(x => (int)x.Monster.AI == 10))
            return false;

        if (Scene.Pets.Count >= 2)
        {
            if (User.Level < 45)
                return false;

            if (Scene.Pets.Count >= 3)
                return false;
        }

        if (!HasAmuletAmount(GetAmuletCost(MagicType.SummonSkeleton)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.SummonSkeleton));
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);

        return true;
    }

    /// <summary>
    /// HealingCircle is aimed at allies under pressure: the user, in-range pets and other group
    /// members who are not invisible and are targeted by at least three monsters without CoolEye
    /// within one to three tiles. GetBestLocation needs one 3x3 area covering two such allies. The
    /// spell shares NextHealingTime with the healing tries and needs one amulet.
    /// </summary>
    private bool TryMassHiding()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        if (GameTime < NextHealingTime) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.HealingCircle && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        var points = new List<Point>();
        var count = 0;

        if (!User.VisibleBuffs.Contains(Shared.Enums.BuffType.M3Invisible))
        {
            foreach (var monster in SearchNearestObject<MonsterObject>(UserLocation, 1, 3))
            {
                if (!monster.CoolEye && monster.TargetId == User.Id)
                {
                    count++;
                }
            }

            if (count >= 3) points.Add(UserLocation);
        }

        foreach (var pet in Scene.Pets)
        {
            var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == pet.Id);
            if (target is null) continue;

            if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

            if (!target.VisibleBuffs.Contains(Shared.Enums.BuffType.M3Invisible))
            {
                count = 0;
                foreach (var monster in SearchNearestObject<MonsterObject>(target.FinalLocation, 1, 3))
                {
                    if (!monster.CoolEye && monster.TargetId == target.Id)
                    {
                        count++;
                    }
                }

                if (count >= 3) points.Add(target.FinalLocation);
            }
        }

        foreach (var member in Scene.GroupWindow.Members.Items)
        {
            if (member.Id != Scene.User.Id)
            {
                var target = Scene.MapControl.Objects.FirstOrDefault(x => x.Id == member.Id);
                if (target is null) continue;

                if (!Scene.MagicInRange(magic, target.FinalLocation)) continue;

                if (!target.VisibleBuffs.Contains(Shared.Enums.BuffType.M3Invisible))
                {
                    count = 0;
                    foreach (var monster in SearchNearestObject<MonsterObject>(target.FinalLocation, 1, 3))
                    {
                        if (!monster.CoolEye && monster.TargetId == target.Id)
                        {
                            count++;
                        }
                    }

                    if (count >= 3) points.Add(target.FinalLocation);
                }
            }
        }

        // can we cast it at all?
        var location = GetBestLocation(UserLocation, 8, 1, 2, points);
        if (location == default) return false;

        // Amulets are checked only after a spot is found, so an equip is requested only when the
        // spell would actually be cast.
        if (!HasAmuletAmount(GetAmuletCost(MagicType.HealingCircle)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.HealingCircle));
            return false;
        }

        if (Scene.CanUseMagic(magic))
        {
            Scene.UseMagic(magic, null, location);
            NextHealingTime = GameTime.AddSeconds(3);
        }

        return true;
    }

    /// <summary>
    /// Invisibility on the user alone, when the user is not already invisible and at least three
    /// monsters without CoolEye within one to three tiles are targeting the user. The amulet check
    /// comes first, so an equip may be requested even when there is no crowd.
    /// </summary>
    private bool TryHiding()
    {
        if (Target == null)
        {
            return false;
        }

        if (UserAction != null) return false;

        var magic = Scene.Magics.FirstOrDefault(m => m.Info.Type == MagicType.Invisibility && m.AutoUse && Scene.MeetRequirement(m.Info) && !(m.Cost > User.CurrentMana));
        if (magic == null) return false;

        if (!HasAmuletAmount(GetAmuletCost(MagicType.Invisibility)))
        {
            EnsureAmuletEquipped(GetAmuletCost(MagicType.Invisibility));
            return false;
        }

        if (User.VisibleBuffs.Contains(Shared.Enums.BuffType.M3Invisible))
        {
            return false;
        }

        var count = 0;
        foreach (var monster in SearchNearestObject<MonsterObject>(UserLocation, 1, 3))
        {
            if (!monster.CoolEye && monster.TargetId == User.Id)
            {
                count++;
            }
        }

        if (count < 3)
        {
            return false;
        }

        if (Scene.CanUseMagic(magic)) Scene.UseMagic(magic, null, Target?.FinalLocation ?? User.FinalLocation);

        return true;
    }

    /// <summary>
    /// Melee driver shared by every class. The TwoHandSword entry must exist in the magic list and
    /// acts as the auto-melee switch: when it is not set to auto-use, only the player's own target
    /// is attacked. Players and pets need Shift. When the target is not adjacent and LargeMonster
    /// is false, a walk request is set and true is returned, so callers count an approach as an
    /// attack.
    /// </summary>
    private bool TryBasicAttack()
    {
        if (Target == null)
        {
            return false;
        }

        var basicMagic = Scene.Magics.FirstOrDefault(x => x.Info.Type == MagicType.TwoHandSword);
        if (basicMagic == null) return false;

        if (!basicMagic.AutoUse && UserTarget != Target) return false;

        if (PvPTarget() && !Scene.Manager.Shift)
            return false;

        if (!UserLocation.InRange(Target.FinalLocation, 1) && !LargeMonster())
        {
            TargetLocation = Target.FinalLocation;
            TargetMapInfo = Target.MapInfo;
            HasLocation = true;
            return true;
        }

        ClearTargetLocation();
        DoMeleeAttack();
        return true;
    }

    /// <summary>
    /// True when the target has AI 211 and an adjacent monster with AI 5 is linked to it through
    /// MainBodyId. The user can then hit the target through that neighbour even though the target
    /// itself is farther away.
    /// </summary>
    private bool LargeMonster()
    {
        if (Target is not MonsterObject { MonsterInfo: not null } monster || (int)monster.MonsterInfo.AI != 211) // 211 is stone wall monster
            return false;

        foreach (MonsterObject monsterObject in SearchNearestObject<MonsterObject>(User.Location, 1, 1))
        {
            // 5 is dummy monster attack AI
            if ((int)monsterObject.MonsterInfo.AI == 5 && monsterObject.MainBodyId == monster.Id) 
                return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the centre for an area spell that covers the most points. A square grid of side
    /// 2*maxDistance+1 is laid around source, and each point adds one to every cell within range of
    /// it on both axes; cells outside the grid are skipped. Among cells reaching at least minCount,
    /// those with the highest count are kept, and the one closest by x-plus-y distance to the
    /// middle of their bounding box is returned. Returns default when there are fewer than minCount
    /// points or no cell qualifies.
    /// </summary>
    public Point GetBestLocation(Point source, int maxDistance, int range, int minCount, List<Point> points)
    {
        if(minCount > points.Count) return default;

        var positionValue = new int[maxDistance * 2 + 1, maxDistance * 2 + 1];

        foreach (var point in points)
        {
            // Example: source (100,100), maxDistance 8 and point (102,99) map to grid cell (10,7).
            // With range 1, cells x 9 to 11 and y 6 to 8 each gain one.
            var x = point.X - source.X + maxDistance;
            var y = point.Y - source.Y + maxDistance;

            for (var dy = -range; dy <= range; dy++)
            {
                var y2 = y + dy;
                if (y2 < 0) continue;

                if (y2 >= maxDistance * 2 + 1)
                    break;

                for (var dx = -range; dx <= range; dx++)
                {
                    var x2 = x + dx;
                    if (x2 < 0) continue;

                    if (x2 >= maxDistance * 2 + 1)
                        break;

                    positionValue[x2, y2]++;
                }
            }
        }

        var maxCount = 0;
        var positions = new List<Point>();
        for (var y = 0; y < maxDistance * 2 + 1; y++)
        {
            for (var x = 0; x < maxDistance * 2 + 1; x++)
            {
                if (positionValue[x, y] < minCount || positionValue[x, y] < maxCount)
                    continue;

                if (positionValue[x, y] > maxCount)
                {
                    positions.Clear();
                    maxCount = positionValue[x, y];
                }

                positions.Add(new Point(source.X - maxDistance + x, source.Y - maxDistance + y));
            }
        }

        if (positions.Count == 0) return default;

        // The middle is the integer average of the smallest and largest coordinates of the best
        // cells, so ties are broken toward their centre.
        var xLength = positions.Min(x => x.X) + positions.Max(x => x.X);
        var yLength = positions.Min(x => x.Y) + positions.Max(x => x.Y);

        var middle = new Point(xLength / 2, yLength / 2);

        return positions.MinBy(x => Math.Abs(x.X - middle.X) + Math.Abs(x.Y - middle.Y));
    }

    /// <summary>
    /// Sends an ItemMove for the first inventory item of the given type and effect that meets
    /// requirements and fits slot, moving the whole stack. AutoEquipTime moves 500 ms ahead before
    /// the scan whether or not a match is found, so repeated calls within that window return false.
    /// True only means the request was queued.
    /// </summary>
    public bool TryEquipItem(ItemType type, ItemEffect effect, EquipmentSlot slot)
    {
        if (User.Dead)
        {
            return false;
        }

        if (GameTime < AutoEquipTime)
        {
            return false;
        }

        AutoEquipTime = GameTime.AddMilliseconds(500);

        foreach (var item in Scene.InventoryWindow.Grid.Items)
        {
            if (item.Info.Type != type || item.Info.Effect != effect)
            {
                continue;
            }

            if (!Scene.MeetRequirement(item.Info))
            {
                continue;
            }

            if (!Scene.CanEquipItem(item.Info, slot))
            {
                continue;
            }

            Scene.Envir.Enqueue(new ItemMove
            {
                GridFrom = GridType.Inventory,
                GridTo = GridType.Equipment,
                ItemId = item.Id,
                SlotTo = (int)slot,
                Amount = item.Amount
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Chooses a target for a manually cast spell, in this priority: the object under the mouse if
    /// eligible, then a living MagicTarget, UserTarget or Target, then a valid monster standing on
    /// the mouse tile, and finally the nearest valid monster within range.
    /// </summary>
    public MapObject FindManualMagicTarget(int range = 8)
    {
        if (IsManualMagicTarget(Scene.MapControl.MouseObject))
        {
            return Scene.MapControl.MouseObject;
        }

        if (MagicTarget is { Dead: false })
        {
            return MagicTarget;
        }

        if (UserTarget is { Dead: false })
        {
            return UserTarget;
        }

        if (Target is { Dead: false })
        {
            return Target;
        }

        foreach (var ob in Scene.MapControl.Objects)
        {
            if (ob is not MonsterObject monster || monster.Dead)
            {
                continue;
            }

            if (monster.Location.X != Scene.MapControl.MouseMapX || monster.Location.Y != Scene.MapControl.MouseMapY)
            {
                continue;
            }

            if (!IsValidAttackTarget(monster))
            {
                continue;
            }

            return monster;
        }

        MonsterObject monsterTarget = null;
        // Covers rings 0 to range around the user. A monster targeting the user returns at once;
        // otherwise the first valid one found is returned, which is random within its ring.
        foreach (MonsterObject monster in SearchNearestObject<MonsterObject>(UserLocation, 0, range))
        {
            if (!IsValidAttackTarget(monster))
            {
                continue;
            }

            if (monster.TargetId == User.Id)
            {
                return monster;
            }

            if (monsterTarget == null)
            {
                monsterTarget = monster;
            }
        }

        return monsterTarget;
    }

    /// <summary>
    /// Rejects null, dead objects, NPCs, items and AI 1 monsters; players and all other monsters
    /// are accepted.
    /// </summary>
    private static bool IsManualMagicTarget(MapObject candidate)
    {
        if (candidate == null || candidate.Dead || candidate is NPCObject || candidate is ItemObject)
        {
            return false;
        }

        if (candidate is MonsterObject { MonsterInfo: not null } monster && (int)monster.MonsterInfo.AI == 1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true when the items a spell consumes are ready: a poison for Poisoning, or enough
    /// amulets for spells with an amulet cost. Spells without either always pass. When something is
    /// missing, an equip is requested and false returned.
    /// </summary>
    public bool PrepareMagicItems(MagicType magicType)
    {
        if (magicType == MagicType.Poisoning)
        {
            return EnsurePoisonEquipped();
        }

        return !RequiresAmulet(magicType) || EnsureAmuletEquipped(GetAmuletCost(magicType));
    }

    /// <summary>
    /// Returns the poison slot item when it holds at least one unit and is a poison item, otherwise
    /// null.
    /// </summary>
    public UserItem GetEquippedPoison()
    {
        var poison = Scene.CharacterWindow.Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Poison);
        if (poison != null && poison.Amount >= 1 && IsPoisonItem(poison.Info))
        {
            return poison;
        }

        return null;
    }

    /// <summary>
    /// Returns the amulet slot item when it holds at least one unit and is of type Amulet or has
    /// the PowerUpAmulet effect, otherwise null.
    /// </summary>
    public UserItem GetEquippedAmulet()
    {
        var amulet = Scene.CharacterWindow.Grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.Amulet);
        if (amulet != null && amulet.Amount >= 1 && (amulet.Info.Type == ItemType.Amulet || amulet.Info.Effect == ItemEffect.PowerUpAmulet))
        {
            return amulet;
        }

        return null;
    }

    private bool HasAmuletAmount(int amount)
    {
        var amulet = GetEquippedAmulet();
        return amulet != null && amulet.Amount >= amount;
    }

    /// <summary>
    /// Amulets consumed per cast. Spells that use none get 0, which also makes RequiresAmulet
    /// false.
    /// </summary>
    private static int GetAmuletCost(MagicType magicType)
    {
        return magicType switch
        {
            MagicType.SoulFireBall or MagicType.SummonSkeleton or MagicType.Invisibility
                or MagicType.HealingCircle or MagicType.SoulShield or MagicType.BlessedArmour
                or MagicType.Purification => 1,
            MagicType.ElementalSuperiority or MagicType.BlindEyes => 2,
            MagicType.GreatSoulBall => 3,
            MagicType.SummonShinsu or MagicType.SummonHolyDeva or MagicType.Contract
                or MagicType.PoisonCloud => 5,
            _ => 0,
        };
    }

    private static bool IsPoisonItem(ItemInfo info)
    {
        return info.Type == ItemType.Poison
            || info.Effect is ItemEffect.SlownessPoison or ItemEffect.DecreaseDefencePoison or ItemEffect.DecreaseMagicDefencePoison;
    }

    private static bool RequiresAmulet(MagicType magicType)
    {
        return GetAmuletCost(magicType) > 0;
    }

    /// <summary>
    /// Returns true only when a poison is already equipped. Otherwise it queues at most one equip
    /// request and returns false, because the equip completes later. Poisons are tried in this
    /// order: last used, Slowness, DecreaseDefence, DecreaseMagicDefence.
    /// </summary>
    private bool EnsurePoisonEquipped()
    {
        if (GetEquippedPoison() != null)
        {
            return true;
        }

        // TryEquipItem moves AutoEquipTime on every call, so the time is saved here and restored
        // before each fallback; otherwise only the first kind could be tried within one call. The
        // last attempt leaves the new time in place.
        var equipTime = AutoEquipTime;

        if (LastPoisonType != ItemEffect.None && TryEquipItem(ItemType.Poison, LastPoisonType, EquipmentSlot.Poison))
        {
            return false;
        }

        AutoEquipTime = equipTime;
        if (TryEquipItem(ItemType.Poison, ItemEffect.SlownessPoison, EquipmentSlot.Poison))
        {
            return false;
        }

        AutoEquipTime = equipTime;
        if (TryEquipItem(ItemType.Poison, ItemEffect.DecreaseDefencePoison, EquipmentSlot.Poison))
        {
            return false;
        }

        AutoEquipTime = equipTime;
        TryEquipItem(ItemType.Poison, ItemEffect.DecreaseMagicDefencePoison, EquipmentSlot.Poison);
        return false;
    }

    /// <summary>
    /// Returns true when enough amulets are equipped. Otherwise it requests an item of type Amulet
    /// with the PowerUpAmulet effect and returns false.
    /// </summary>
    private bool EnsureAmuletEquipped(int amount = 1)
    {
        if (HasAmuletAmount(amount))
        {
            return true;
        }

        TryEquipItem(ItemType.Amulet, ItemEffect.PowerUpAmulet, EquipmentSlot.Amulet);
        return false;
    }

    /// <summary>
    /// Sends a plain attack toward the target's tile when CanAttack allows. A target on the user's
    /// own tile gives no direction and is skipped.
    /// </summary>
    public void DoMeleeAttack()
    {
        if (Target == null || Target.FinalLocation == UserLocation)
        {
            return;
        }

        if (CanAttack)
        {
            User.AttemptAction(new ActionInformation
            {
                Action = MirAction.Attack1,
                Direction = Functions.DirectionFromPoint(UserLocation, Target.FinalLocation),
                Location = UserLocation,
                MapInfo = User.MapInfo,
            });
        }
    }

    /// <summary>
    /// Clears both targets. Clearing only Target would let Process copy UserTarget back on the next
    /// tick.
    /// </summary>
    public void ClearTarget()
    {
        UserTarget = null;
        Target = null;
    }

    public void ClearTargetLocation()
    {
        HasLocation = false;
        TargetLocation = default;
        TargetMapInfo = null;
    }

    /// <summary>
    /// Clears both targets when the ignored object is the current target, then adds a one-minute
    /// ignore unless one already exists. An existing entry is not extended.
    /// </summary>
    public void IgnoreTarget(MapObject target)
    {
        if(target == null) return;
        if (target == Target) ClearTarget();
        if (IgnoreTargets.Any(x => x.Id == target.Id)) return;
        IgnoreTargets.Add((target.Id, GameTime.AddMinutes(1)));
    }
}
