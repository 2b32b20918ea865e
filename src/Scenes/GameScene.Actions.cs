/*
 * Handles the player's actions in the game scene: choosing and checking spell targets, deciding
 * whether the automation should fire each warrior skill, casting spells, picking up items, using
 * and equipping items, and a few UI and mouse hooks. CanUseMagic and MagicInRange decide whether a
 * cast is possible. UseMagic builds an ActionInformation and either stores it on AutoAttack as a
 * pending user action or passes it to User.AttemptAction. The Should* checks share one pattern: a
 * tile test around the player using HasBlockingObject, then the learned UserMagic with its AutoUse
 * flag, requirements, cooldown against Envir.ServerTime, and mana. Item handling sends ItemMove or
 * ItemUse messages through Envir.Enqueue. Per-kind cooldowns are kept in scene fields and compared
 * with Manager.GameTime.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DXLibrary.Controls;
using DXLibrary.Enums;
using Game.Envir;
using Game.Models;
using Game.Models.Automation;
using Shared;
using Shared.DbModels;
using Game.Enums;
using Shared.Enums;
using Shared.Models;
using Shared.Network.Game;
using Game.Scenes.Game;

namespace Game.Scenes
{
    public partial class GameScene : DXSceneControl
    {
        /// <summary>
        /// Picks the object a spell should land on, based on the spell type. Attack spells in the
        /// two offensive groups ask AutoAttack.FindManualMagicTarget, passing 8. Helping spells
        /// fall back to the player. Revive accepts only a dead player under the cursor. Every other
        /// type returns null, meaning no object is chosen.
        /// </summary>
        private MapObject ResolveMagicTarget(MagicType magicType)
        {
            switch (magicType)
            {
                case MagicType.Fencing:
                case MagicType.Barrier:
                case MagicType.GreaterHealing:
                case MagicType.Vampirism:
                case MagicType.RedOrchidAttack:
                case MagicType.WizardryAssassinate:
                case MagicType.Chant:
                case MagicType.MonkArt:
                    return AutoAttack.FindManualMagicTarget(8);

                case MagicType.Healing:
                case MagicType.Recovery:
                case MagicType.Bloodlust:
                    // The player is the default, so a heal with nothing valid under the mouse
                    // lands on self. The mouse object replaces it only if AutoAttack accepts it as
                    // a help target.
                    MapObject helpTarget = User;
                    if (MapControl.MouseObject != null && AutoAttack.IsValidHelpTarget(MapControl.MouseObject))
                        helpTarget = MapControl.MouseObject;
                    return helpTarget;

                case MagicType.Revive:
                    var mouseObject = MapControl.MouseObject;
                    // Only a dead PlayerObject qualifies. A dead monster, or a living player under
                    // the cursor, yields null.
                    if (mouseObject != null && mouseObject is PlayerObject && mouseObject.Dead)
                        return MapControl.MouseObject;
                    return null;

                case MagicType.Trap:
                case MagicType.HeavenlySword:
                case MagicType.SnowWind:
                case MagicType.Abyss:
                case MagicType.Comet:
                case MagicType.BlessedLightning:
                case MagicType.Assassinate:
                    return AutoAttack.FindManualMagicTarget(8);

                default:
                    return null;
            }
        }

        
        /// <summary>
        /// Returns false at the first check that fails: requirements, ability to act, cooldown,
        /// then mana.
        /// </summary>
        public bool CanUseMagic(UserMagic magic)
        {
            
            if (!MeetRequirement(magic.Info))
                return false;

            // ProtectionField is gated by User.CanDash rather than CanMagic. It can therefore pass
            // while CanMagic is false, and fail while CanMagic is true.
            if (magic.Info.Type == MagicType.ProtectionField)
            {
                if (!User.CanDash)
                    return false;
            }
            else if (!User.CanMagic)
                return false;

            // The cooldown is measured against Envir.ServerTime, whereas the other throttles in
            // this file use Manager.GameTime.
            if (Envir.ServerTime < magic.NextCastTime)
                return false;

            // A cost equal to current mana is still allowed; only a cost above it fails.
            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }

        /// <summary>
        /// Self-centred and area spells in the first groups, plus AwakeFury and Blink, are always
        /// in range. Fencing needs a distance band. Every other type, Assassinate included, must
        /// pass InRange with 8 against the target location. In C# the position of case labels does
        /// not matter, so the default placed mid-switch still catches only the types that are not
        /// listed.
        /// </summary>
        public bool MagicInRange(UserMagic magic, Point targetLocation)
        {
            switch (magic.Info.Type)
            {
                case MagicType.ProtectionField:
                case MagicType.MassRecovery:
                case MagicType.Revive:
                case MagicType.BladeStorm:
                case MagicType.ElementalBarrierAssault:
                case MagicType.BlackNight:
                case MagicType.SpellShield:
                case MagicType.SwiftWind:
                case MagicType.Concealment:
                case MagicType.Meditation:
                case MagicType.Awakening:
                case MagicType.AdamantineBladeMastery:
                case MagicType.Resilience:
                case MagicType.RedPeony:
                case MagicType.Mirroring:
                case MagicType.SoulShield:
                case MagicType.ReflectDamage:
                case MagicType.ChimeOfThunder:
                case MagicType.BellOfTransparency:
                case MagicType.ConcentrationMode:
                case MagicType.Erasion:
                case MagicType.BladeDance:
                case MagicType.Evasion:
                case MagicType.Stealth:
                case MagicType.ShadowStep:
                case MagicType.PoisonCloud:
                case MagicType.Afterimage:
                    return true;
                case MagicType.AwakeFury:
                case MagicType.Blink:
                    return true;
                default:
                    return User.Location.InRange(targetLocation, 8);
                case MagicType.Assassinate:
                    return User.Location.InRange(targetLocation, 8);
                // Fencing needs the target inside InRange 8 but outside InRange 2. A target close
                // enough to pass the 2 check is rejected even though it also passes the 8 check.
                case MagicType.Fencing:
                    if (!User.Location.InRange(targetLocation, 8))
                        return false;

                    return !User.Location.InRange(targetLocation, 2);
                
            }
        }

        public void UseMagic(UserMagic magic, MapObject target = null, Point targetLocation = default, bool ignoreLock = true)
        {
            // Only the player's own casts wait for the action lock; the automation's are already timed.
            bool userAction = !ignoreLock;
            // FlamingSword is not cast as an action. It sends a MagicToggle at most once per 300
            // ms of GameTime, and nothing else happens on this path.
            if (magic.Info.Type == MagicType.FlamingSword)
            {
                if (Manager.GameTime >= ToggleTime)
                {
                    ToggleTime = Manager.GameTime.AddMilliseconds(300);
                    Envir.Enqueue(new MagicToggle
                    {
                        MagicType = magic.Info.Type,
                    });
                }
            }
            else
            {
                // If the spell's items cannot be prepared, the cast is dropped before any action
                // is built.
                if (!AutoAttack.PrepareMagicItems(magic.Info.Type))
                    return;

                // Facing comes from the target object's location when one is given, otherwise from
                // targetLocation. With neither supplied, the default Point (0,0) is used.
                MirDirection direction = MapControl.GetDirection(target?.Location.X ?? targetLocation.X, target?.Location.Y ?? targetLocation.Y);

                var action = new ActionInformation
                {
                    Action = MirAction.Magic,
                    MapInfo = User.MapInfo,
                    Location = User.Location,
                    Direction = direction,
                    Magic = magic.Info.Type,
                };

        
                // Each action carries either one target object or one target location, never both.
                if (target == null)
                    action.TargetLocations.Add(targetLocation);
                else
                    action.Targets.Add(target);

                // A pending user action expires 600 ms of GameTime after it is stored on
                // AutoAttack. Automation casts skip this and run at once through AttemptAction.
                if (userAction)
                {
                    AutoAttack.UserAction = action;
                    AutoAttack.UserActionTime = Manager.GameTime.AddMilliseconds(600);
                }
                else
                    User.AttemptAction(action);
            }
        }

        /// <summary>
        /// Slaying needs the CanSlaying flag, some target, and the learned skill with AutoUse on.
        /// It also needs its requirements, cooldown and mana to pass.
        /// </summary>
        public bool ShouldSlaying()
        {
            if (!CanSlaying)
                return false;

            // Either the target the player chose or the automation's own target is enough.
            if (AutoAttack.UserTarget == null && AutoAttack.Target == null)
                return false;

            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.Slaying);
            if (magic == null || !magic.AutoUse)
                return false;

            if (!MeetRequirement(magic.Info))
                return false;

            if (Envir.ServerTime < magic.NextCastTime)
                return false;

            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }

        /// <summary>
        /// Needs some target and a learned TwinDrakeBlade with AutoUse on, requirements met, and
        /// enough mana for its cost.
        /// </summary>
        public bool ShouldTwinDrakeBlade()
        {
            if (AutoAttack.UserTarget == null && AutoAttack.Target == null)
                return false;

            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.TwinDrakeBlade);
            if (magic == null)
                return false;
            if (!magic.AutoUse)
                return false;

            if (!MeetRequirement(magic.Info))
                return false;

            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }


        /// <summary>
        /// Same gates as Slaying, minus the CanSlaying flag, applied to DoubleSlash.
        /// </summary>
        public bool ShouldDoubleSlash()
        {
            if (AutoAttack.UserTarget == null && AutoAttack.Target == null)
                return false;

            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.DoubleSlash);
            if (magic == null || !magic.AutoUse)
                return false;

            if (!MeetRequirement(magic.Info))
                return false;

            if (Envir.ServerTime < magic.NextCastTime)
                return false;

            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }


        /// <summary>
        /// Fires only when an object blocks the tile two steps ahead in the given direction. Walls
        /// and the map edge never count, because HasBlockingObject returns false for them.
        /// </summary>
        public bool ShouldThrusting(MirDirection direction)
        {
            if (!HasBlockingObject(User.Location.Move(direction, 2)))
                return false;

            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.Thrusting);
            if (magic == null) return false;
            if (!magic.AutoUse) return false;

            if (!MeetRequirement(magic.Info))
                return false;

            if (Envir.ServerTime < magic.NextCastTime)
                return false;

            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }

        public bool ShouldHalfMoon(MirDirection direction)
        {
            bool halfMoonReady = false;
            // Tests the tiles one step away in the directions shifted by -1, 1 and 2 from the
            // facing, skipping 0 (straight ahead). If the only monster stands directly ahead,
            // halfMoonReady stays false.
            for (int i = -1; i <= 2; i++)
            {
                if (i != 0 && HasBlockingObject(User.Location.Move(direction.ShiftDirection(i), 1)))
                {
                    halfMoonReady = true;
                    break;
                }
            }
            if (!halfMoonReady)
                return false;
            
            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.Halfmoon);
            if (magic == null)
                return false;
            if (!magic.AutoUse)
                return false;

            if (!MeetRequirement(magic.Info))
                return false;

            if (Envir.ServerTime < magic.NextCastTime)
                return false;

            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }

        /// <summary>
        /// Counts blocking objects one step away in the directions shifted by 1 through 7; shift 0
        /// is not counted. Monsters on two of those tiles give 2.
        /// </summary>
        public int CrossHalfMoonTargets(MirDirection direction)
        {
            int targets = 0;
            for (int i = 1; i <= 7; i++)
            {
                if (HasBlockingObject(User.Location.Move(direction.ShiftDirection(i), 1)))
                    targets++;
            }
            return targets;
        }

        /// <summary>
        /// Needs at least one counted neighbour, then the usual learned, AutoUse, requirement,
        /// cooldown and mana gates.
        /// </summary>
        public bool ShouldCrossHalfMoon(MirDirection direction)
        {
            if (CrossHalfMoonTargets(direction) == 0)
                return false;

            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.CrossHalfMoon);
            if (magic == null)
                return false;
            if (!magic.AutoUse)
                return false;

            if (!MeetRequirement(magic.Info))
                return false;

            if (Envir.ServerTime < magic.NextCastTime)
                return false;

            if (magic.Cost > User.CurrentMana)
                return false;

            return true;
        }
        /// <summary>
        /// Needs the CanFlamingSword flag, a target, and the learned skill meeting its
        /// requirements. The test ends there.
        /// </summary>
        public bool ShouldFlamingSword()
        {
            if (!CanFlamingSword)
                return false;

            if (AutoAttack.UserTarget == null && AutoAttack.Target == null)
                return false;

            UserMagic magic = Magics.FirstOrDefault(x => x.Info.Type == MagicType.FlamingSword);
            if (magic == null)
                return false;

            if (!MeetRequirement(magic.Info))
                return false;

            return true;
        }

        /// <summary>
        /// Treats off-map points and walls as blocked; otherwise any Blocking object on the tile
        /// blocks. With no map loaded it reports false.
        /// </summary>
        public bool IsBlockingOrWall(Point p)
        {
            if (MapControl.MapFormat == null) return false;
            if (p.X < 0 || p.Y < 0 || p.X >= MapControl.MapFormat.Width || p.Y >= MapControl.MapFormat.Height)
                return true;

            // Walls is a flat row-major array with index X + Y * Width. With Width 100, point
            // (3,2) gives index 203.
            if (MapControl.MapFormat.Walls[(p.X + p.Y * MapControl.MapFormat.Width)])
                return true;

            // A tile whose object list is null is treated as empty.
            List<MapObject> objects = MapControl.ObjectsRows[p.X, p.Y];

            if (objects == null) return false;
            return objects.Any(ob => ob.Blocking);
        }

        /// <summary>
        /// Unlike IsBlockingOrWall, off-map points and walls return false here. Only a Blocking
        /// object on a valid floor tile counts, which is what the Should* skill checks rely on.
        /// </summary>
        public bool HasBlockingObject(Point p)
        {
            if (MapControl.MapFormat == null)
                return false;

            if (p.X < 0 || p.Y < 0 || p.X >= MapControl.MapFormat.Width || p.Y >= MapControl.MapFormat.Height)
                return false;

            if (MapControl.MapFormat.Walls[(p.X + p.Y * MapControl.MapFormat.Width)])
                return false;

            List<MapObject> objects = MapControl.ObjectsRows[p.X, p.Y];
            if (objects == null)
                return false;

            return objects.Any(ob => ob.Blocking);
        }

        /// <summary>
        /// Sends one request when any item lies on the player's exact tile, at most once per 300
        /// ms. The timer only advances when a request is sent, so an empty tile sets no wait.
        /// </summary>
        public void PickUp()
        {
            if (Manager.GameTime < PickUpTime) return;

            List<MapObject> objectsExact = MapControl.ObjectsRows[User.Location.X, User.Location.Y];

            if (objectsExact == null) return;

            foreach (var el in objectsExact)
            {
                if (el is ItemObject)
                {
                    PickUpTime = Manager.GameTime.AddMilliseconds(300);
                    Envir.Enqueue(new PickUp());
                    break;
                }
            }
        }

        public bool IsValidFilter(ItemObject item)
        {

            // Ore whose Durability is below DropFilterOrePurity is rejected before any rule is
            // looked at.
            if (item.Item.Info.Type == ItemType.Ore && item.Item.Durability < DropFilterOrePurity) return false;

            // An item with no entry in DropFilterList gets rule value 0.
            PickUpRule rule = DropFilterList.FirstOrDefault(f => f.Item == item.Item.Info)?.Rule ?? 0;

            switch (rule)
            {
                case PickUpRule.Include:
                    return false;
                case PickUpRule.IncludeNoStat:
                    // IncludeNoStat rejects only items with no stats; an item with at least one
                    // stat passes.
                    if (item.Item.Stats.Count == 0)
                        return false;
                    break;
            }

            return true;
        }

        public void WindowOpened(WindowType windowType)
        {
            // Matches any active Windows quest whose progress is below its task count, and which
            // either has no targets (so any window matches) or names this window. One message is
            // sent however many quests match.
            if (QuestTrackerWindow.ActiveQuests.Items.Any(
                quest => quest.Info.QuestType == QuestType.Windows &&
                quest.Progress < quest.Info.TaskCount &&
                ( quest.Info.Targets.Count == 0 ||
                quest.Info.Targets.Any(x => x.Window == windowType))))
            {
                Envir.Enqueue(new QuestOpenWindow
                {
                    Window = windowType,
                });
            }
        }

        /// <summary>
        /// Returns false when nothing is done because the item is null, too heavy, or on cooldown.
        /// Returns true otherwise, including when a dialog opens and sending waits for
        /// confirmation. It also returns true for item types this switch does not handle.
        /// </summary>
        public bool UseItem(UserItem item)
        {
            if (item == null) return false;

            switch (item.Info.Type)
            {
                case ItemType.Weapon:
                case ItemType.Armour:
                case ItemType.Helmet:
                case ItemType.Torch:
                case ItemType.Necklace:
                case ItemType.Bracelet:
                case ItemType.Ring:
                case ItemType.Shoes:
                case ItemType.Poison:
                case ItemType.Hook:
                case ItemType.Flower:
                case ItemType.Shield:
                case ItemType.SubWeapon:
                case ItemType.Light:
                case ItemType.Spectacles:
                    EquipmentSlot slot = GetRecommendedEquipmentSlot(item.Info.Type);
                    // The same inventory weight hint is shown whether the hand limit or the body
                    // limit was exceeded.
                    if (!CanEquipItem(item.Info, slot))
                    {
                        ReceiveMessage(new ChatMessage
                        {
                            Type = MessageType.Hint,
                            Message = Envir.Language[LanguageKey.InventoryWeight]
                        });
                        return false;
                    }

                    PlaySound(item.Info.Type, item.Info.Effect);
                    // Moves the whole stack amount from the item's current grid to the chosen
                    // equipment slot.
                    Envir.Enqueue(new ItemMove
                    {
                        GridFrom = item.Grid,
                        GridTo = GridType.Equipment,
                        ItemId = item.Id,
                        SlotTo = (int)slot,
                        Amount = item.Amount,
                    });
                    break;
                case ItemType.Potion:
                    switch (item.Info.Effect)
                    {
                        case ItemEffect.HealthPotion:
                            // Health and mana potions each have their own 1 s cooldown. One of
                            // each can be used back to back, while other effects share
                            // ItemUseTime.
                            if (Manager.GameTime < HealthPotionTime)
                                return false;
                            HealthPotionTime = Manager.GameTime.AddSeconds(1);
                            break;
                        case ItemEffect.ManaPotion:
                            if (Manager.GameTime < ManaPotionTime)
                                return false;
                            ManaPotionTime = Manager.GameTime.AddSeconds(1);
                            break;
                        case ItemEffect.PetRevive:
                            if (Manager.GameTime < ItemUseTime)
                                return false;
                            // PetRevive uses the shared 100 ms cooldown and also switches auto
                            // play off.
                            ItemUseTime = Manager.GameTime.AddMilliseconds(100);

                            AutoPlayOff();
                            break;
                        
                        case ItemEffect.TaoStoneEncryption:
                            // The class-change text window returns at once with no cooldown or
                            // sound. ClassChange is sent only when Confirm is clicked, with the
                            // typed text converted to a class at that moment.
                            var taoBox = new DXTextInputWindow(this, 
                                LanguageKey.SingleChangeClassWindowText,
                                LanguageKey.ChangeClassWindowText
                                );
                            
                            taoBox.ConfirmButton.MouseClick += (o, ea) => Envir.Enqueue(new ClassChange
                            {
                                Grid = item.Grid, 
                                Id = item.Id, 
                                ClassToChange = GameLanguage.ConvertClassFromText(taoBox.InputTextBox.Text),
                            });

                            return true;
                        case ItemEffect.GenderChangeScroll:
                        {
                            // The new gender is the opposite of the current one, fixed when the
                            // dialog opens. The Yes action therefore sends the gender named in the
                            // prompt, then plays the scroll sound.
                            MirGender newGender =
                                User.Gender == MirGender.Male ? MirGender.Female : MirGender.Male;
                            string genderText = newGender == MirGender.Male ? "Male" : "Female";
                            var dialog = new DXMessageBoxControl(this, LanguageKey.None, LanguageKey.None, DXMessageButton.YesNo);
                            dialog.Title.Text = "Change gender";
                            dialog.Message.Text = "Change your gender to " + genderText + "? This consumes the scroll.";
                            dialog.YesAction = () =>
                            {
                                Envir.Enqueue(new GenderChange
                                {
                                    Grid = item.Grid,
                                    Id = item.Id,
                                    GenderToChange = newGender
                                });
                                Envir.PlaySound(SoundFile.LCScrollTeleport, SoundType.Game);
                            };
                            return true;
                        }
                        case ItemEffect.ClassChangeScroll:
                            // Opening ChangeClassWindow is all this branch does here.
                            new ChangeClassWindow(this);
                            return true;
                        case ItemEffect.GuildBanner:
                        {
                            var guildBox = new DXTextInputWindow(this,
                                LanguageKey.GuildForm,
                                LanguageKey.GuildForm
                            );

                            // The guild name is read from the text box at the moment Confirm is
                            // clicked.
                            guildBox.ConfirmButton.MouseClick += (o, ea) => Envir.Enqueue(new GuildUse
                            {
                                Grid = item.Grid,
                                Id = item.Id,
                                GuildName = guildBox.InputTextBox.Text,
                            });

                            return true;
                        }
                        default:
                            // All other potion effects share ItemUseTime, allowing one use per 100
                            // ms.
                            if (Manager.GameTime < ItemUseTime)
                                return false;
                            ItemUseTime = Manager.GameTime.AddMilliseconds(100);
                            break;
                    }

                    // Stacks of EXP tomes or skill books ask for an amount between 1 and the stack
                    // size; the cooldown above has already been set. Non-numeric input sends
                    // nothing, but the window is disposed either way.
                    if ((item.Info.Effect == ItemEffect.EXPTome || item.Info.Effect == ItemEffect.SkillBook) && item.Amount > 1)
                    {
                        var amountBox = new ItemAmountWindow(this, new UserItem(item), LanguageKey.HowMuchExp, 1, item.Amount);
                        amountBox.ConfirmButton.MouseClick += (o, e) =>
                        {
                            if (int.TryParse(amountBox.AmountTextBox.TextBox.Text, out int amount))
                                Envir.Enqueue(new ItemUse
                                {
                                    Grid = item.Grid,
                                    Slot = item.Slot,
                                    Id = item.Id,
                                    UseAmount = amount,
                                });
                            amountBox.Dispose();
                        };
                        return true;
                    }

                    // Single use: sound first, then an ItemUse with amount 1.
                    PlaySound(item.Info.Type, item.Info.Effect);

                    Envir.Enqueue(new ItemUse
                    {
                        Grid = item.Grid,
                        Slot = item.Slot,
                        Id = item.Id,
                        UseAmount = 1,
                    });
                    break;
                // Pet eggs skip all cooldowns and play the sound chosen for no effect.
                case ItemType.PetEgg:
                    PlaySound(item.Info.Type, ItemEffect.Nothing);

                    Envir.Enqueue(new ItemUse
                    {
                        Grid = item.Grid,
                        Slot = item.Slot,
                        Id = item.Id,
                        UseAmount = 1,
                    });
                    break;
            }
            return true;
        }
        /// <summary>
        /// Equipment types with their own sounds each get one. Potions are split by effect, with
        /// health, mana and hybrid sharing the potion sound. Every other type, including torches
        /// and shields, uses the generic sound.
        /// </summary>
        public void PlaySound(ItemType type, ItemEffect effect)
        {
            switch (type)
            {
                case ItemType.Weapon:
                    Envir.PlaySound(SoundFile.BtnPtEquip, Enums.SoundType.Game);
                    break;
                case ItemType.Armour:
                    Envir.PlaySound(SoundFile.BtnClArmor, Enums.SoundType.Game);
                    break;
                case ItemType.Helmet:
                    Envir.PlaySound(SoundFile.BtnClCap, Enums.SoundType.Game);
                    break;
                case ItemType.Necklace:
                    Envir.PlaySound(SoundFile.BtnClNecklace, Enums.SoundType.Game);
                    break;
                case ItemType.Bracelet:
                    Envir.PlaySound(SoundFile.BtnClBracelet, Enums.SoundType.Game);
                    break;
                case ItemType.Ring:
                    Envir.PlaySound(SoundFile.BtnClRing, Enums.SoundType.Game);
                    break;
                case ItemType.Shoes:
                    Envir.PlaySound(SoundFile.BtnClBoot, Enums.SoundType.Game);
                    break;
                case ItemType.Potion:
                    switch (effect)
                    {
                        case ItemEffect.HealthPotion:
                        case ItemEffect.ManaPotion:
                        case ItemEffect.HybridPotion:
                            Envir.PlaySound(SoundFile.BtnUsePotion, Enums.SoundType.Game);
                            break;
                        default:
                            Envir.PlaySound(SoundFile.BtnClUnknown, Enums.SoundType.Game);
                            break;
                    }
                    break;
                default:
                    Envir.PlaySound(SoundFile.BtnClUnknown, Enums.SoundType.Game);
                    break;
            }
        }

        /// <summary>
        /// Uses the first inventory item whose effect matches, then stops whether or not that use
        /// succeeded. With no match, nothing happens.
        /// </summary>
        public void UseItem(ItemEffect effect)
        {
            foreach (var item in InventoryWindow.Grid.Items)
            {
                if (item.Info.Effect != effect) continue;
                UseItem(item);
                return;
            }
        }

        /// <summary>
        /// Most types map to a fixed slot; Hook maps to Amulet. Types with no slot give None.
        /// </summary>
        public EquipmentSlot GetRecommendedEquipmentSlot(ItemType type)
        {
            switch (type)
            {
                case ItemType.Weapon:
                    return EquipmentSlot.Weapon;
                case ItemType.Armour:
                    return EquipmentSlot.Armour;
                case ItemType.Helmet:
                    return EquipmentSlot.Helmet;
                case ItemType.Torch:
                    return EquipmentSlot.Torch;
                case ItemType.Necklace:
                    return EquipmentSlot.Necklace;
                case ItemType.Bracelet:
                {
                    ItemGridControl grid = CharacterWindow.Grid;

                    var slot = EquipmentSlot.BraceletL;
                    // Left is the default. Right is chosen when Shift is held, or when left is
                    // filled and right is empty. With both filled and no Shift, the result is
                    // left, so a new bracelet replaces the left one.
                    if (Manager.Shift || (grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.BraceletL) != null && grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.BraceletR) == null)) slot = EquipmentSlot.BraceletR;

                    return slot;

                }
                case ItemType.Ring:
                {
                    ItemGridControl grid = CharacterWindow.Grid;

                    var slot = EquipmentSlot.RingL;
                    // Rings follow the same left/right rule as bracelets.
                    if (Manager.Shift || (grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.RingL) != null && grid.Items.FirstOrDefault(x => x.Slot == (int)EquipmentSlot.RingR) == null)) slot = EquipmentSlot.RingR;

                    return slot;
                }
                case ItemType.Shoes:
                    return EquipmentSlot.Shoes;
                case ItemType.Poison:
                    return EquipmentSlot.Poison;
                case ItemType.Hook:
                    return EquipmentSlot.Amulet;
                case ItemType.Flower:
                    return EquipmentSlot.Flower;
                
                case ItemType.Light:
                    return EquipmentSlot.Light;
                case ItemType.Spectacles:
                    return EquipmentSlot.Spectacles;
                case ItemType.Shield:
                    return EquipmentSlot.Shield;
                case ItemType.SubWeapon:
                    return EquipmentSlot.SubWeapon;
                default:
                    return EquipmentSlot.None;

            }
        }

        public bool CanEquipItem(ItemInfo info, EquipmentSlot slot)
        {
            // The item now in the slot is swapped out, so its weight is subtracted before the new
            // item's weight is added. An empty slot counts as weight 0.
            UserItem old = CharacterWindow.Grid.Items.FirstOrDefault(x => x.Slot == (int)slot);

            int oldWeight = old?.Info.Weight ?? 0;
            switch (slot)
            {
                case EquipmentSlot.Weapon:// Main Hand Weapon Slot.
                case EquipmentSlot.Torch:
                case EquipmentSlot.Shield: // Off Hand Weapon Slot.
                case EquipmentSlot.SubWeapon:
                    // With HandWeight 20, an old weapon of 5, a new one of 8 and a WeaponWeight of
                    // 22: 20 - 5 + 8 = 23 > 22, so the result is false.
                    if (User.HandWeight - oldWeight + info.Weight > User.Stats[StatType.WeaponWeight]) // If item change and weapon weight stat is greater then stat send back false.
                        return false;
                    break;
                default:
                    // Every non-hand slot, None included, is measured as BodyWeight against the
                    // BagWeight stat.
                    if (User.BodyWeight - oldWeight + info.Weight > User.Stats[StatType.BagWeight])
                        return false;
                    break;
            }


            return true;
        }

        public void CheckFailedOrder()
        {
            var changed = false;

            foreach (var order in GameStoreWindow.OrderList.Items)
            {
                // An order counts once it has Failed and OrderDate plus 12 hours is no later than
                // GameTime. The first such order ends the search.
                if (order.Status != OrderStatus.Failed || order.OrderDate.AddHours(12) > Manager.GameTime) continue;
                changed = true;
                break;
            }

            // All three alerts follow the same flag, so they also clear when no order qualifies.
            MainUI.GameStoreAlert.IsVisible = changed;
            GameStoreWindow.ChargeAlert.IsVisible = changed;
            GameStoreWindow.OrderAlert.IsVisible = changed;

            if (!changed)
            {
                PaymentMessageBox?.Dispose();
                PaymentMessageBox = null;
                return;
            }

            // A new box is created only if none exists or the old one was disposed, so repeated
            // calls do not stack dialogs.
            if (PaymentMessageBox == null || PaymentMessageBox.IsDisposed)
            {
                PaymentMessageBox = new DXMessageBoxControl(this,
                    Shared.Enums.LanguageKey.PaymentFailedTitle, Shared.Enums.LanguageKey.PaymentFailed,
                    DXMessageButton.Ok)
                {
                    OKAction = () =>
                    {
                        GameStoreWindow.Show();
                        GameStoreWindow.TabControl.ActivePage = GameStoreWindow.StorePage;
                    },
                };
            }
        }

        public void Message(string message)
        {
            // Each line expires 5 s of GameTime after it is added. The list is capped at 10 by
            // removing the oldest, so an eleventh message drops the first.
            OutputMessages.Add((message, Manager.GameTime.AddSeconds(5)));
            if (OutputMessages.Count > 10)
                OutputMessages.RemoveAt(0);
        }

        public override void OnMouseDown(MouseEventArgs e)
        {
            // A right-click while an item is selected cancels the selection and swallows the
            // click; the base handler is not called.
            if (e.Button == MouseButtons.Right && SelectedItem != null)
            {
                SelectedItem = null;
                return;
            }

            base.OnMouseDown(e);
        }

        public override void OnMouseUp(MouseEventArgs e)
        {
            // Clears only the released button's flag from MapButtons, leaving any other held
            // buttons set, before the base handler runs.
            MapControl.MapButtons &= ~e.Button;
            base.OnMouseUp(e);
        }
    }
}
