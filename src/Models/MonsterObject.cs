/*
 * Builds, animates and draws one monster on the game map from an ObjectMonster packet. Load copies
 * the packet's state, picks the Image number and calls UpdateLibraries, which loads the body
 * library for that image and fills Frames with its animation table. SetAction and SetAnimation
 * then map each incoming MirAction to an entry of Frames, creating effects and playing sounds
 * keyed by Image. FrameChanged launches projectiles and hit effects when FrameIndex reaches 3
 * during attacks and spells. CalculateArea, BeginDraw, DrawStaticEffects and MouseOver all read
 * the image at RenderFrameIndex from BodyLibrary, so Image, Frames and BodyLibrary must stay in
 * step: whenever Image changes, UpdateLibraries has to run before the next animation lookup.
 */
using DXLibrary.Controls;
using DXLibrary.Envir;
using Game.Enums;
using Game.Scenes;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Network.Server;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Game.Models
{
    /// <summary>
    /// A monster keeps two per-image facts in sync: Image picks both the library file and the frame
    /// table, and Flag holds a dormant or resting pose that SetAnimation reads while the monster
    /// stands. The switch statements throughout the class are keyed on the numeric Image value.
    /// Adding support for a new image usually means touching UpdateLibraries and, where needed,
    /// SetAction, SetAnimation, FrameChanged and DrawStaticEffects.
    /// </summary>
    public class MonsterObject : MapObject
    {
        /// <summary>
        /// Maps each animation this monster's image supports to its frame range. UpdateLibraries
        /// clears and refills it, and SetAnimation looks entries up with TryGetValue. An animation
        /// missing from the table falls back to Frame.Empty instead of throwing, so a table may
        /// define only the animations its image actually has.
        /// </summary>
        public Dictionary<MirAnimation, Frame> Frames = new();

        /// <summary>
        /// Drawing multiplier used only in BeginDraw. At the default of 1 no offset correction is
        /// computed and the sprite is drawn at its natural size.
        /// </summary>
        public float Scale { get; set; } = 1;

        /// <summary>
        /// Body image library chosen from Image in UpdateLibraries. It is read by CalculateArea,
        /// BeginDraw, DrawStaticEffects and MouseOver, and each of those except CalculateArea
        /// checks it for null before use.
        /// </summary>
        public DXImageLibrary BodyLibrary;

        /// <summary>
        /// Selects the library file, the frame table, sounds and effects. Load sets it from
        /// MonsterInfo or overrides it with image 12, and SetAction swaps between images 11 and 12
        /// when a Revive action ends, so it can differ from MonsterInfo.Image.
        /// </summary>
        public MonsterImage Image;

        /// <summary>
        /// Dead monsters and any monster whose PetOwner is non-empty do not block movement. A null
        /// PetOwner counts as empty, so such a monster blocks while alive.
        /// </summary>
        public override bool Blocking
        {
            get { return !Dead && string.IsNullOrEmpty(PetOwner); }
        }

        public MonsterInfo MonsterInfo { get; set; }
        public long OwnerId { get; set; }
        public long TargetId { get; set; }

        /// <summary>
        /// Per-instance pose switch. For images 120, 121, 123, 124, 230, 231 and 232 it makes
        /// Standing show Dormant, and for image 154 it makes Standing show Resting. Load sets it
        /// from the packet's Extra bit, SetAnimation clears it on Revive for the dormant images,
        /// and SetAction clears and sets it for image 154.
        /// </summary>
        public bool Flag { get; set; }

        /// <summary>
        /// Shown as a second line under the name by DrawName and used by Blocking. The empty-string
        /// default keeps the monster blocking until a packet supplies an owner.
        /// </summary>
        public string PetOwner { get; set; } = string.Empty;

        /// <summary>
        /// Variant number used by UpdateFrame for image 178, where each unit moves RenderFrameIndex
        /// forward by 80 images.
        /// </summary>
        public int ExtraInt { get; set; }

        /// <summary>
        /// Drives the name colour in Process: values 1 to 7 choose a colour, and any other value
        /// leaves the name white unless Shocked or Enraged applies.
        /// </summary>
        public int PetLevel { get; set; }

        public override int MapDrawY
        {
            get
            {
                return base.MapDrawY;
            }
        }

        public long MainBodyId { get; set; }


        public MonsterObject(GameScene scene) : base(scene)
        {
        }

        /// <summary>
        /// Copies one ObjectMonster packet into this object and puts it into its first action. The
        /// order matters: Image must be chosen before UpdateLibraries builds Frames, and Frames
        /// must exist before SetAction, because SetAnimation looks the new animation up in Frames
        /// and PlayMonsterSound derives its sound id from Image.
        /// </summary>
        public void Load(ObjectMonster p)
        {
            Id = p.Id;

            MonsterInfo = p.Info;

            MapInfo = p.MapInfo;
            Location = p.Location;
            // FinalLocation starts equal to Location so the initial Dead or Standing action below,
            // which is built from FinalLocation, places the monster on the packet's tile.
            FinalLocation = p.Location;
            Direction = p.Direction;
            Level = MonsterInfo.Level;
            Undead = MonsterInfo.Undead;

            MainBodyId = p.MainBodyId;

            // The display name comes from the language table for this MonsterInfo rather than from
            // the packet, so it follows the client's language setting.
            Name = Scene.Envir.Language.GetName(MonsterInfo);
            Light = p.Light;
            Dead = p.Dead;
            Health = p.Health;
            MaxHealth = p.MaxHealth;
            OwnerId = p.OwnerId;
            TargetId = p.TargetId;
            Shocked = p.Shocked;
            Enraged = p.Enraged;
            CoolEye = p.CoolEye;
            PetOwner = p.PetOwner;
            PetLevel = p.PetLevel;
            ExtraInt = p.ExtraInt;

            // Monsters whose AI value is 11 and whose packet has Extra set are drawn with image 12
            // instead of their info image. SetAction later toggles between images 11 and 12
            // whenever a Revive action ends.
            if (MonsterInfo.AI == (MonsterAI)11 && p.Extra)
                Image = (MonsterImage)12;
            else
                Image = MonsterInfo.Image;

            // Each buff in the packet is both recorded in VisibleBuffs and applied through
            // ApplyBuffEffect. BeginDraw reads VisibleBuffs to draw at half opacity when
            // TemporalFlux is present.
            foreach (BuffType visibleBuff in p.Buffs)
            {
                VisibleBuffs.Add(visibleBuff);

                ApplyBuffEffect(visibleBuff);
            }

            // AddRange appends, so poisons already held by this object before Load remain
            // alongside the packet's list.
            Poisons.AddRange(p.Poisons);

            // Must run after Image is final and before SetAction, since the action's animation is
            // resolved against the Frames table built here.
            UpdateLibraries();

            // A monster that arrives already dead goes straight to the Dead animation with no
            // pre-battle sound and no random frame offset.
            if (Dead)
            {
                SetAction(new ActionInformation
                {
                    Action = MirAction.Dead,
                    MapInfo = MapInfo,
                    Location = FinalLocation,
                    Direction = Direction
                });
            }
            else
            {
                // This switch tests p.Info.Image, the info image, rather than the Image field that
                // the AI override above may have replaced. Each listed case applies only when the
                // packet's Extra bit is set; otherwise the default runs and only the sound plays.
                switch (p.Info.Image)
                {
                    case (MonsterImage)120 when p.Extra:
                    case (MonsterImage)121 when p.Extra:
                    case (MonsterImage)123 when p.Extra:
                    case (MonsterImage)232 when p.Extra:
                    case (MonsterImage)230 when p.Extra:
                    case (MonsterImage)231 when p.Extra:
                    case (MonsterImage)124 when p.Extra:
                        // With Flag set, SetAnimation shows the Dormant frames while Standing, and
                        // no pre-battle sound plays for these images.
                        Flag = true;
                        break;
                    // Image 154 with Extra both starts resting, through Flag, and still plays its
                    // pre-battle sound.
                    case (MonsterImage)154 when p.Extra:
                        Flag = true;
                        PlayMonsterSound(SoundFile.PreBattle1);
                        break;
                    // Reached for every other image, and for the images above when Extra is clear.
                    default:
                        PlayMonsterSound(SoundFile.PreBattle1);
                        break;
                }

                // The live monster starts in Standing at its final tile; SetAnimation replaces
                // Standing with Dormant or Resting when Flag was just set.
                SetAction(new ActionInformation
                {
                    Action = MirAction.Standing,
                    MapInfo = MapInfo,
                    Location = FinalLocation,
                    Direction = Direction
                });

                // Moves the animation clock back by a random amount below the current frame's
                // TotalDelay, so monsters that load together do not play their standing loop in
                // step. Random.NextInt64 with a zero bound returns 0, so an empty frame gets no
                // offset.
                FrameStartTime -= TimeSpan.FromTicks(Random.Shared.NextInt64(CurrentFrame.TotalDelay.Ticks));
            }

            // Runs last, once Location, Dead and the action are in place.
            LocationChanged();
        }

        /// <summary>
        /// Plays a per-image sound by shifting the given SoundFile member into this image's sound
        /// block.
        /// </summary>
        private void PlayMonsterSound(SoundFile file)
        {
            // Each image owns a block of 50 ids starting at 200000 + Image × 50; for example image
            // 12 gives 200600 plus the member's own number. Members numbered below 50 stay inside
            // the image's block.
            file = (SoundFile)(200000 + (int)Image * 50 + (int)file);

            Scene.Envir.PlaySound(file, SoundType.Game);
        }

        /// <summary>
        /// After the base advances the frame, image 178 reads a different image set chosen by
        /// ExtraInt.
        /// </summary>
        public override void UpdateFrame()
        {
            base.UpdateFrame();

            switch (Image)
            {
                case (MonsterImage)178:
                    // Die and Dead are left unshifted, so every variant shares the same death
                    // images at 400 and up.
                    if (CurrentAction.Action != MirAction.Die && CurrentAction.Action != MirAction.Dead)
                    {
                        // Example: ExtraInt 2 and render index 5 give 5 + 2 × 80 = 165. ExtraInt 0
                        // leaves the index unchanged.
                        RenderFrameIndex = RenderFrameIndex + ExtraInt * 80;
                    }
                    break;
            }
        }

        /// <summary>
        /// Recomputes the name colour on every call, after the base processing.
        /// </summary>
        public override void Process()
        {
            base.Process();
            // Resetting to white first ensures a state that has ended, such as Shocked turning
            // off, no longer colours the name.
            NameColour = Color.White;

            // Priority order is Shocked, then Enraged, then PetLevel; only the first matching
            // state colours the name.
            if (Shocked)
            {
                NameColour = Color.Peru;
            }
            else if (Enraged)
            {
                NameColour = Color.Red;
            }
            else if (PetLevel > 0)
            {
                // PetLevel above 7 hits the discard arm and keeps the white set above.
                NameColour = PetLevel switch
                {
                    1 => Color.Aqua,
                    2 => Color.Aquamarine,
                    3 => Color.LightSeaGreen,
                    4 => Color.SlateBlue,
                    5 => Color.SteelBlue,
                    6 => Color.MediumBlue,
                    7 => Color.Navy,
                    _ => NameColour,
                };
            }
        }

        /// <summary>
        /// Loads the body library for Image and rebuilds Frames for it. Frame arguments are the
        /// start image, the image count, a third layout value and the per-image delay. Where the
        /// third value is 10, animations start 80 images apart; where it is 8, they start 64 apart;
        /// where it is 0, they sit within one short run.
        /// </summary>
        public void UpdateLibraries()
        {
            // The gender argument is always Male here, and the library is picked purely by the
            // numeric Image value.
            BodyLibrary = Scene.Envir.GetLibrary(DXImageFile.Monster, (int)Image, MirGender.Male);

            // Clearing first keeps no animation from an earlier image, which matters when Image
            // swaps between 11 and 12: 11 defines Transform and 12 defines TransformBack.
            Frames.Clear();
            switch (Image)
            {
                // Images 50 and 51 share the common layout plus a one-image Skeleton at 340.
                case (MonsterImage)50:
                case (MonsterImage)51:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    // Walking_Back reuses the Walking images played in reverse at a fixed 50 ms
                    // per image; SetAnimation uses it for the Pushed action. Every table here that
                    // has Walking builds its Walking_Back this way.
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    // Dead is a single held image; here it is the last image of Die: 260 + 10 − 1
                    // = 269. Most tables below follow the same rule.
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Skeleton] = new Frame(340, 1, 1, TimeSpan.FromMilliseconds(500));
                    break;
                // Same as images 50 and 51 except that Skeleton's third argument is 0 instead of
                // 1.
                case (MonsterImage)102:
                case (MonsterImage)103:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Skeleton] = new Frame(340, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 10 adds an Appear animation marked Blend, which BeginDraw reads through
                // CurrentFrame.Blend to draw that animation with blending on.
                case (MonsterImage)10:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Appear] = new Frame(340, 10, 0, TimeSpan.FromMilliseconds(100)) { Blend = true };
                    break;
                // Image 11 places Appear first at 0, which pushes Standing to 80 and Walking to
                // 160. It has no Attack1, and its Transform sits at 340.
                case (MonsterImage)11:
                    Frames[MirAnimation.Appear] = new Frame(0, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Standing] = new Frame(80, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Transform] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 12 uses the common layout with TransformBack at 340 played in reverse.
                // SetAnimation plays it for Revive, after which SetAction switches Image back to
                // 11.
                case (MonsterImage)12:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.TransformBack] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100)) { Reversed = true };
                    break;
                // Image 13 adds an Appear at 340 with third argument 0. FrameChanged and
                // DrawStaticEffects also treat image 13 specially.
                case (MonsterImage)13:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Appear] = new Frame(340, 10, 0, TimeSpan.FromMilliseconds(100));
                    break;
                // The largest group shares the plain layout: Standing, Walking, Walking_Back,
                // Attack1, Struck, Die and Dead only. Any Spell action on these images falls back
                // to Attack1 in SetAnimation because no Attack2 exists.
                case (MonsterImage)2:
                case (MonsterImage)5:
                case (MonsterImage)52:
                case (MonsterImage)53:
                case (MonsterImage)54:
                case (MonsterImage)55:
                case (MonsterImage)56:
                case (MonsterImage)59:
                case (MonsterImage)65:
                case (MonsterImage)66:
                case (MonsterImage)67:
                case (MonsterImage)68:
                case (MonsterImage)69:
                case (MonsterImage)70:
                case (MonsterImage)74:
                case (MonsterImage)78:
                case (MonsterImage)79:
                case (MonsterImage)80:
                case (MonsterImage)81:
                case (MonsterImage)82:
                case (MonsterImage)83:
                case (MonsterImage)84:
                case (MonsterImage)85:
                case (MonsterImage)87:
                case (MonsterImage)88:
                case (MonsterImage)89:
                case (MonsterImage)90:
                case (MonsterImage)91:
                case (MonsterImage)92:
                case (MonsterImage)93:
                case (MonsterImage)94:
                case (MonsterImage)95:
                case (MonsterImage)96:
                case (MonsterImage)97:
                case (MonsterImage)98:
                case (MonsterImage)99:
                case (MonsterImage)100:
                case (MonsterImage)104:
                case (MonsterImage)105:
                case (MonsterImage)106:
                case (MonsterImage)107:
                case (MonsterImage)108:
                case (MonsterImage)109:
                case (MonsterImage)110:
                case (MonsterImage)111:
                case (MonsterImage)112:
                case (MonsterImage)113:
                case (MonsterImage)114:
                case (MonsterImage)115:
                case (MonsterImage)116:
                case (MonsterImage)117:
                case (MonsterImage)119:
                case (MonsterImage)122:
                case (MonsterImage)125:
                case (MonsterImage)126:
                case (MonsterImage)127:
                case (MonsterImage)128:
                case (MonsterImage)129:
                case (MonsterImage)131:
                case (MonsterImage)133:
                case (MonsterImage)134:
                case (MonsterImage)135:
                case (MonsterImage)136:
                case (MonsterImage)139:
                case (MonsterImage)140:
                case (MonsterImage)141:
                case (MonsterImage)142:
                case (MonsterImage)143:
                case (MonsterImage)144:
                case (MonsterImage)146:
                case (MonsterImage)147:
                case (MonsterImage)148:
                case (MonsterImage)149:
                case (MonsterImage)150:
                case (MonsterImage)156:
                case (MonsterImage)158:
                case (MonsterImage)159:
                case (MonsterImage)160:
                case (MonsterImage)161:
                case (MonsterImage)162:
                case (MonsterImage)163:
                case (MonsterImage)167:
                case (MonsterImage)168:
                case (MonsterImage)173:
                case (MonsterImage)174:
                case (MonsterImage)179:
                case (MonsterImage)180:
                case (MonsterImage)181:
                case (MonsterImage)183:
                case (MonsterImage)210:
                case (MonsterImage)211:
                case (MonsterImage)241:
                case (MonsterImage)242:
                case (MonsterImage)244:
                case (MonsterImage)245:
                case (MonsterImage)248:
                case (MonsterImage)250:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 57 has no Walking. Appear and Disappear share images 10 to 17, with
                // Disappear reversed, and Standing uses third argument 0.
                case (MonsterImage)57:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(30, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(110, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(130, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(139, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Appear] = new Frame(10, 8, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Disappear] = new Frame(10, 8, 0, TimeSpan.FromMilliseconds(100)) { Reversed = true };
                    break;
                // Image 1 uses the 64-step layout and defines no Struck, Die or Dead, so those
                // actions get Frame.Empty in SetAnimation.
                case (MonsterImage)1:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 8, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(64, 6, 8, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(64, 6, 8, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(128, 6, 8, TimeSpan.FromMilliseconds(100));
                    break;
                // Images 3 and 4 have only Standing and Attack1; Attack1 starts at 128, two
                // 64-image blocks in.
                case (MonsterImage)3:
                case (MonsterImage)4:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 8, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(128, 6, 8, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 58 uses the 64-step layout: Die has only 4 images, so Dead is 208 + 4 − 1
                // = 211.
                case (MonsterImage)58:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 8, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(64, 6, 8, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(64, 6, 8, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(128, 6, 8, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(192, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(208, 4, 8, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(211, 1, 8, TimeSpan.FromMilliseconds(500));
                    break;
                // Images 60 to 63 have no Walking or Attack1 and use third argument 0 throughout.
                case (MonsterImage)60:
                case (MonsterImage)61:
                case (MonsterImage)62:
                case (MonsterImage)63:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Struck] = new Frame(10, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(29, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 64 matches 60 to 63 except that Standing is a single image.
                case (MonsterImage)64:
                    Frames[MirAnimation.Standing] = new Frame(0, 1, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Struck] = new Frame(10, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(29, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 71 has a 4-image Die, so Dead is 260 + 4 − 1 = 263.
                case (MonsterImage)71:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 4, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(263, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 72 inserts Combination1 at 240, moving Struck, Die and Dead one block
                // later to 320, 340 and 349.
                case (MonsterImage)72:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination1] = new Frame(240, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(320, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(349, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 73 is the common layout plus an Appear at 340.
                case (MonsterImage)73:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Appear] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Images 75 to 77 add Harvested at 340. SetAnimation maps the Skeleton action to
                // Harvested.
                case (MonsterImage)75:
                case (MonsterImage)76:
                case (MonsterImage)77:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Harvested] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 86 adds Attack2 at 340, which SetAnimation uses for Spell; its Spell also
                // plays MonsterAttack2.
                case (MonsterImage)86:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 118 has a Special animation that SetAnimation plays for Revive; everything
                // uses third argument 0.
                case (MonsterImage)118:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Special] = new Frame(10, 6, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(20, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(30, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(39, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 101 pairs Appear and a reversed Disappear over the same images starting at
                // 70.
                case (MonsterImage)101:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(10, 6, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(50, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(60, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(69, 1, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Appear] = new Frame(70, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Disappear] = new Frame(70, 10, 0, TimeSpan.FromMilliseconds(100)) { Reversed = true };
                    break;
                // These dormant images start with Dormant and Awaken sharing image 0: Dormant
                // holds the first image of the 6-image Awaken run, and the remaining blocks follow
                // from 80.
                case (MonsterImage)120:
                case (MonsterImage)121:
                case (MonsterImage)230:
                case (MonsterImage)231:
                    Frames[MirAnimation.Dormant] = new Frame(0, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Awaken] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Standing] = new Frame(80, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(240, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(320, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(349, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Images 123 and 232 keep the common layout with Attack2 at 340 and put Dormant
                // and Awaken at 420. DrawStaticEffects also draws an overlay for them.
                case (MonsterImage)123:
                case (MonsterImage)232:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dormant] = new Frame(420, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Awaken] = new Frame(420, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 124 has a 20-image Awaken with third argument 0 starting at 0, so Standing
                // begins at 20 and each later block is 20 further along than in the common layout.
                case (MonsterImage)124:
                    Frames[MirAnimation.Dormant] = new Frame(0, 1, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Awaken] = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Standing] = new Frame(20, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(100, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(100, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(180, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(260, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(280, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(289, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)130:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Special] = new Frame(10, 6, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(18, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(29, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 132 has Standing and Walking on the same images from 0 but with different
                // third arguments and delays, and it has no Attack1 or Struck.
                case (MonsterImage)132:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Die] = new Frame(80, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(89, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 137 has a 20-image Die starting at 30, so Dead is 30 + 20 − 1 = 49.
                case (MonsterImage)137:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(10, 6, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(20, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(30, 20, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(49, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)138:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 145 puts Special at 240, Attack2 at 320 and a 20-wide Die at 420, so Dead
                // is 420 + 20 − 1 = 439.
                case (MonsterImage)145:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Special] = new Frame(240, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack2] = new Frame(320, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(400, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(420, 20, 20, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(439, 1, 20, TimeSpan.FromMilliseconds(500));
                    break;
                // Images 151, 152, 153, 155 and 157 share the common layout plus Attack2 at 340.
                case (MonsterImage)151:
                case (MonsterImage)152:
                case (MonsterImage)153:
                case (MonsterImage)155:
                case (MonsterImage)157:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 154 adds Resting at 420, which SetAnimation shows during Standing while
                // Flag is set.
                case (MonsterImage)154:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Resting] = new Frame(420, 4, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Images 164 and 165 use one-image Standing and Attack1 with third argument 0.
                case (MonsterImage)164:
                case (MonsterImage)165:
                    Frames[MirAnimation.Standing] = new Frame(0, 1, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(10, 1, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(20, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(30, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(39, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 166 has a 20-wide Die, making Dead 279, and a 20-wide Attack2 starting at
                // 580.
                case (MonsterImage)166:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 20, 20, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(279, 1, 20, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(580, 20, 20, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)169:
                case (MonsterImage)170:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Combination1] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Images 171 and 172 use 10-image runs with third argument 0, and their Struck
                // plays 4 images at 200 ms each.
                case (MonsterImage)171:
                case (MonsterImage)172:
                    Frames[MirAnimation.Standing] = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(200));
                    Frames[MirAnimation.Walking] = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(10, 10, 0, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(30, 4, 0, TimeSpan.FromMilliseconds(200));
                    Frames[MirAnimation.Die] = new Frame(40, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(49, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)175:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Combination1] = new Frame(340, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination2] = new Frame(420, 10, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 176 stands at 600 ms per image, holds Dead at 1000 ms, and shares images
                // 10 to 13 between Appear and a reversed Disappear.
                case (MonsterImage)176:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 0, TimeSpan.FromMilliseconds(600));
                    Frames[MirAnimation.Attack1] = new Frame(20, 6, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(30, 2, 0, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(40, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(49, 1, 0, TimeSpan.FromMilliseconds(1000));
                    Frames[MirAnimation.Appear] = new Frame(10, 4, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Disappear] = new Frame(10, 4, 0, TimeSpan.FromMilliseconds(100)) { Reversed = true };
                    break;
                // Image 178 loops 20 standing images and has Die at 400; UpdateFrame shifts
                // non-death frames by ExtraInt × 80.
                case (MonsterImage)178:
                    Frames[MirAnimation.Standing] = new Frame(0, 20, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack1] = new Frame(20, 10, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Die] = new Frame(400, 18, 0, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(417, 1, 0, TimeSpan.FromMilliseconds(500));
                    break;
                // Images 190 and 191 walk with 8 images at 60 ms each, and their 9-image Die gives
                // Dead 270 + 9 − 1 = 278.
                case (MonsterImage)190:
                case (MonsterImage)191:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 8, 10, TimeSpan.FromMilliseconds(60));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 8, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 9, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(278, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)192:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 10, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(276, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)193:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 8, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(276, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 7, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)194:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(279, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)195:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(279, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 8, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)196:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 10, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(279, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack3] = new Frame(430, 8, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)197:
                case (MonsterImage)198:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 9, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(278, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)199:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(277, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 9, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)200:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 10, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 3, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(270, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(279, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(350, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack3] = new Frame(430, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)201:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 8, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 4, 10, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(320, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(329, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(400, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack3] = new Frame(480, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack4] = new Frame(560, 8, 10, TimeSpan.FromMilliseconds(100));
                    break;
                // Image 185 has only Standing, Attack1 and Attack2, so walking, struck and death
                // actions get Frame.Empty.
                case (MonsterImage)185:
                    Frames[MirAnimation.Standing] = new Frame(0, 10, 0, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(10, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack2] = new Frame(40, 20, 0, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)212:
                case (MonsterImage)213:
                case (MonsterImage)214:
                case (MonsterImage)215:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(267, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 8, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)216:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Special] = new Frame(420, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack3] = new Frame(500, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack4] = new Frame(580, 8, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)220:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 7, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(266, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)221:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)222:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 10, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)223:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 9, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(268, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 5, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)224:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(267, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack3] = new Frame(420, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)225:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 2, 2, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(260, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(269, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack2] = new Frame(340, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Attack3] = new Frame(420, 9, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)240:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 10, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(320, 9, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(328, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                case (MonsterImage)243:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Attack1] = new Frame(80, 9, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 10, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(320, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(329, 1, 10, TimeSpan.FromMilliseconds(500));
                    // For image 243 Appear is the reversed run and Disappear the forward one over
                    // the same images from 400.
                    Frames[MirAnimation.Appear] = new Frame(400, 6, 10, TimeSpan.FromMilliseconds(100)) { Reversed = true };
                    Frames[MirAnimation.Disappear] = new Frame(400, 6, 10, TimeSpan.FromMilliseconds(100));
                    break;
                case (MonsterImage)246:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(240, 3, 10, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(320, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(327, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Image 247 puts Appear forward and Disappear reversed over images from 560.
                case (MonsterImage)247:
                    Frames[MirAnimation.Standing] = new Frame(0, 6, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination1] = new Frame(240, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination2] = new Frame(320, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(400, 3, 10, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(480, 10, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(489, 1, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Appear] = new Frame(560, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Disappear] = new Frame(560, 6, 10, TimeSpan.FromMilliseconds(100)) { Reversed = true };
                    break;
                case (MonsterImage)249:
                    Frames[MirAnimation.Standing] = new Frame(0, 4, 10, TimeSpan.FromMilliseconds(500));
                    Frames[MirAnimation.Walking] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Walking_Back] = new Frame(80, 6, 10, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true };
                    Frames[MirAnimation.Attack1] = new Frame(160, 8, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination1] = new Frame(240, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Combination2] = new Frame(320, 6, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Struck] = new Frame(400, 3, 10, TimeSpan.FromMilliseconds(150));
                    Frames[MirAnimation.Die] = new Frame(480, 9, 10, TimeSpan.FromMilliseconds(100));
                    Frames[MirAnimation.Dead] = new Frame(489, 1, 10, TimeSpan.FromMilliseconds(500));
                    break;
                // Any image not listed gets a single two-second Standing image; every other action
                // then resolves to Frame.Empty.
                default:
                    Frames[MirAnimation.Standing] = new Frame(0, 1, 0, TimeSpan.FromSeconds(2));
                    break;
            }

            // Clears AreaValid after the library and frame table change, so the area is no longer
            // treated as valid for the new images.
            AreaValid = false;
        }

        /// <summary>
        /// Does per-image bookkeeping before handing the action to the base, then creates
        /// start-of-action effects. CurrentAction is read before base.SetAction, so it still holds
        /// the action being replaced.
        /// </summary>
        protected override void SetAction(ActionInformation info)
        {
            // Image 154 leaves its resting pose as soon as any action other than Standing is set.
            if (Image == (MonsterImage)154 && info.Action != MirAction.Standing)
            {
                Flag = false;
            }

            // These changes happen when a Revive action ends. Images 11 and 12 swap and rebuild
            // their tables, and 154 returns to resting. Because this runs after the check above,
            // image 154 leaving Revive for any action ends with Flag true.
            if (CurrentAction.Action == MirAction.Revive)
            {
                if (Image == (MonsterImage)11)
                {
                    Image = (MonsterImage)12;
                    UpdateLibraries();
                }
                else if (Image == (MonsterImage)12)
                {
                    Image = (MonsterImage)11;
                    UpdateLibraries();
                }
                else if (Image == (MonsterImage)154)
                {
                    Flag = true;
                }
            }

            // The image swap and UpdateLibraries run before this call so the base handles the new
            // action against the rebuilt Frames.
            base.SetAction(info);

            // Effects here appear when the action starts; projectiles and hit effects timed to a
            // frame are created in FrameChanged instead.
            switch (info.Action)
            {
                case MirAction.Die:
                    switch (Image)
                    {
                        case (MonsterImage)52:
                            // Death effects built with CreateEffect and a Location stay on the
                            // tile where the monster died, facing no particular direction.
                            Effect.CreateEffect(Scene, (EffectType)107).Location = Location;
                            break;
                        case (MonsterImage)65:
                        case (MonsterImage)66:
                        case (MonsterImage)67:
                        case (MonsterImage)68:
                        case (MonsterImage)69:
                            Effect.CreateEffect(Scene, (EffectType)108).Location = Location;
                            break;
                        case (MonsterImage)74:
                            Effect.CreateEffect(Scene, (EffectType)111).Location = Location;
                            break;
                        case (MonsterImage)139:
                            Effect.CreateEffect(Scene, (EffectType)120).Location = Location;
                            break;
                        case (MonsterImage)141:
                            // Image 141 uses a directed death effect, taking the monster's facing
                            // as well as its tile.
                            CreateDirectedEffect((EffectType)122);
                            break;
                        case (MonsterImage)142:
                        case (MonsterImage)143:
                        case (MonsterImage)144:
                            Effect.CreateEffect(Scene, (EffectType)123).Location = Location;
                            break;
                        case (MonsterImage)151:
                            Effect.CreateEffect(Scene, (EffectType)125).Location = Location;
                            break;
                        case (MonsterImage)152:
                            CreateDirectedEffect((EffectType)128);
                            break;
                        case (MonsterImage)157:
                            Effect.CreateEffect(Scene, (EffectType)135).Location = Location;
                            break;
                        case (MonsterImage)154:
                            Effect.CreateEffect(Scene, (EffectType)136).Location = Location;
                            break;
                        case (MonsterImage)164:
                            Effect.CreateEffect(Scene, (EffectType)140).Location = Location;
                            break;
                        case (MonsterImage)165:
                            Effect.CreateEffect(Scene, (EffectType)143).Location = Location;
                            break;
                        case (MonsterImage)166:
                            Effect.CreateEffect(Scene, (EffectType)146).Location = Location;
                            break;
                        case (MonsterImage)173:
                            Effect.CreateEffect(Scene, (EffectType)149).Location = Location;
                            break;
                        case (MonsterImage)211:
                            Effect.CreateEffect(Scene, (EffectType)188).Location = Location;
                            break;
                        case (MonsterImage)214:
                        case (MonsterImage)215:
                            Effect.CreateEffect(Scene, (EffectType)194).Location = Location;
                            break;
                        case (MonsterImage)190:
                            Effect.CreateEffect(Scene, (EffectType)161).Location = Location;
                            break;
                    }
                    break;
                case MirAction.Attack1:
                    switch (Image)
                    {
                        case (MonsterImage)3:
                            CreateDirectedEffect((EffectType)105);
                            break;
                        case (MonsterImage)71:
                            CreateDirectedEffect((EffectType)109);
                            break;
                        case (MonsterImage)74:
                            CreateDirectedEffect((EffectType)110);
                            break;
                        case (MonsterImage)93:
                        case (MonsterImage)244:
                            CreateDirectedEffect((EffectType)112);
                            break;
                        case (MonsterImage)90:
                            CreateDirectedEffect((EffectType)113);
                            break;
                        case (MonsterImage)92:
                            CreateDirectedEffect((EffectType)114);
                            break;
                        case (MonsterImage)101:
                            Effect.CreateEffect(Scene, (EffectType)115).Location = Location;
                            break;
                        case (MonsterImage)12:
                            CreateDirectedEffect((EffectType)106);
                            break;
                        case (MonsterImage)13:
                            // Image 13's attack effect is attached to this monster through Owner
                            // instead of being placed on a tile.
                            Effect.CreateEffect(Scene, (EffectType)29).Owner = this;
                            break;
                        case (MonsterImage)117:
                            CreateDirectedEffect((EffectType)116);
                            break;
                        case (MonsterImage)124:
                            CreateDirectedEffect((EffectType)117);
                            break;
                        case (MonsterImage)140:
                            CreateDirectedEffect((EffectType)121);
                            break;
                        case (MonsterImage)151:
                            CreateDirectedEffect((EffectType)124);
                            break;
                        case (MonsterImage)152:
                            CreateDirectedEffect((EffectType)126);
                            break;
                        case (MonsterImage)153:
                            CreateDirectedEffect((EffectType)129);
                            break;
                        case (MonsterImage)156:
                            CreateDirectedEffect((EffectType)132);
                            break;
                        case (MonsterImage)157:
                            CreateDirectedEffect((EffectType)133);
                            break;
                        case (MonsterImage)164:
                            CreateDirectedEffect((EffectType)139);
                            break;
                        case (MonsterImage)165:
                            CreateDirectedEffect((EffectType)142);
                            break;
                        case (MonsterImage)166:
                            CreateDirectedEffect((EffectType)144);
                            break;
                        // Image 176 places its attack effect one tile ahead in its facing
                        // direction rather than on its own tile.
                        case (MonsterImage)176:
                            Effect effect = Effect.CreateEffect(Scene, (EffectType)147);
                            effect.Direction = Direction;
                            effect.Location = Location.Move(Direction, 1);
                            break;
                        case (MonsterImage)212:
                        case (MonsterImage)213:
                            // For images 212 and 213 only Direction is set on the new effect; no
                            // Location or Owner is assigned here.
                            Effect.CreateEffect(Scene, (EffectType)191).Direction = Direction;
                            break;
                        case (MonsterImage)190:
                            CreateDirectedEffect((EffectType)159);
                            break;
                        case (MonsterImage)191:
                            CreateDirectedEffect((EffectType)162);
                            break;
                        case (MonsterImage)192:
                            CreateDirectedEffect((EffectType)164);
                            break;
                        case (MonsterImage)193:
                            CreateDirectedEffect((EffectType)166);
                            break;
                        case (MonsterImage)195:
                            CreateDirectedEffect((EffectType)168);
                            break;
                        case (MonsterImage)201:
                            CreateDirectedEffect((EffectType)176);
                            break;
                        case (MonsterImage)185:
                            CreateDirectedEffect((EffectType)184);
                            break;
                        case (MonsterImage)243:
                            CreateDirectedEffect((EffectType)197);
                            break;
                        case (MonsterImage)245:
                            CreateDirectedEffect((EffectType)198);
                            break;
                    }
                    break;
                // Spell effects are keyed by the same image numbers, separately from Attack1;
                // several images, such as 152 and 190, have an effect for both.
                case MirAction.Spell:
                    switch (Image)
                    {
                        case (MonsterImage)138:
                            CreateDirectedEffect((EffectType)119);
                            break;
                        case (MonsterImage)152:
                            CreateDirectedEffect((EffectType)127);
                            break;
                        case (MonsterImage)155:
                            CreateDirectedEffect((EffectType)131);
                            break;
                        case (MonsterImage)157:
                            CreateDirectedEffect((EffectType)134);
                            break;
                        case (MonsterImage)166:
                            Effect.CreateEffect(Scene, (EffectType)145).Location = Location;
                            break;
                        case (MonsterImage)173:
                            CreateDirectedEffect((EffectType)148);
                            break;
                        case (MonsterImage)190:
                            CreateDirectedEffect((EffectType)160);
                            break;
                        case (MonsterImage)192:
                            CreateDirectedEffect((EffectType)165);
                            break;
                        case (MonsterImage)212:
                            Effect.CreateEffect(Scene, (EffectType)192).Direction = Direction;
                            break;
                        case (MonsterImage)213:
                            Effect.CreateEffect(Scene, (EffectType)193).Direction = Direction;
                            break;
                        case (MonsterImage)214:
                            Effect.CreateEffect(Scene, (EffectType)195).Direction = Direction;
                            break;
                        case (MonsterImage)215:
                            Effect.CreateEffect(Scene, (EffectType)196).Direction = Direction;
                            break;
                        case (MonsterImage)193:
                            CreateDirectedEffect((EffectType)167);
                            break;
                        case (MonsterImage)196:
                            CreateDirectedEffect((EffectType)170);
                            break;
                        case (MonsterImage)197:
                            CreateDirectedEffect((EffectType)171);
                            break;
                        case (MonsterImage)198:
                            CreateDirectedEffect((EffectType)172);
                            break;
                        case (MonsterImage)199:
                            CreateDirectedEffect((EffectType)173);
                            break;
                        case (MonsterImage)185:
                            CreateDirectedEffect((EffectType)187);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Places an effect on this monster's tile and facing. Most attack and spell effects above
        /// go through here.
        /// </summary>
        private void CreateDirectedEffect(EffectType type)
        {
            Effect effect = Effect.CreateEffect(Scene, type);
            effect.Direction = Direction;
            effect.Location = Location;
        }

        /// <summary>
        /// Draws the name and, underneath it, the PetOwner text, both in NameColour from Process.
        /// </summary>
        public override void DrawName()
        {
            DXLabelControl nameVisual = DrawLabel(Name, FontStyle.Regular, 12, 0, NameColour);

            // If the name label is not drawn, the owner line is skipped too, since it is
            // positioned from the name label's height.
            if (nameVisual == null) return;

            DrawLabel(PetOwner, FontStyle.Regular, 12, nameVisual.Height, NameColour);
        }

        /// <summary>
        /// Picks the MirAnimation for the current action, plays the action's sound, and sets
        /// CurrentFrame from Frames.
        /// </summary>
        protected override void SetAnimation()
        {
            // None marks that no animation was chosen.
            MirAnimation animation = MirAnimation.None;

            switch (CurrentAction.Action)
            {
                case MirAction.Standing:
                    animation = MirAnimation.Standing;
                    switch (Image)
                    {
                        // The when clauses send these images to Dormant or Resting only while Flag
                        // is set; with Flag clear the standard Standing chosen above stays.
                        case (MonsterImage)120 when Flag:
                        case (MonsterImage)121 when Flag:
                        case (MonsterImage)123 when Flag:
                        case (MonsterImage)232 when Flag:
                        case (MonsterImage)230 when Flag:
                        case (MonsterImage)231 when Flag:
                        case (MonsterImage)124 when Flag:
                            animation = MirAnimation.Dormant;
                            break;
                        case (MonsterImage)154 when Flag:
                            animation = MirAnimation.Resting;
                            break;
                    }
                    break;
                // Being pushed plays the reversed Walking_Back frames rather than Walking.
                case MirAction.Pushed:
                    animation = MirAnimation.Walking_Back;
                    break;
                case MirAction.Walking:
                    animation = MirAnimation.Walking;
                    break;
                case MirAction.Attack1:
                    PlayMonsterSound(SoundFile.Miss);
                    animation = MirAnimation.Attack1;
                    break;
                // RangeAttack shares the Attack1 animation and the Miss sound; the projectile
                // itself comes later from FrameChanged.
                case MirAction.RangeAttack:
                    PlayMonsterSound(SoundFile.Miss);
                    animation = MirAnimation.Attack1;
                    break;
                case MirAction.Spell:
                    // Spell prefers Attack2 and falls back to Attack1 for images whose table has
                    // no Attack2.
                    animation = Frames.ContainsKey(MirAnimation.Attack2) ? MirAnimation.Attack2 : MirAnimation.Attack1;
                    switch (Image)
                    {
                        // Only these three images play MonsterAttack2 when casting; all others
                        // play Miss.
                        case (MonsterImage)86:
                        case (MonsterImage)138:
                        case (MonsterImage)173:
                            PlayMonsterSound(SoundFile.MonsterAttack2);
                            break;
                        default:
                            PlayMonsterSound(SoundFile.Miss);
                            break;
                    }
                    break;
                case MirAction.Die:
                    PlayMonsterSound(SoundFile.MonsterDie);
                    animation = MirAnimation.Die;
                    break;
                case MirAction.Dead:
                    animation = MirAnimation.Dead;
                    break;
                case MirAction.Skeleton:
                    PlayMonsterSound(SoundFile.MonsterHarvested);
                    animation = MirAnimation.Harvested;
                    break;
                case MirAction.Struck:
                    PlayMonsterSound(SoundFile.MonsterInjured);
                    animation = MirAnimation.Struck;
                    break;
                case MirAction.Appear:
                    PlayMonsterSound(SoundFile.MonsterAppear);
                    animation = MirAnimation.Appear;
                    break;
                case MirAction.Disappear:
                    PlayMonsterSound(SoundFile.MonsterDisappear);
                    animation = MirAnimation.Disappear;
                    break;
                // Revive covers transforms, awakenings and special moves depending on the image.
                // Images not listed keep animation None and fall through to Frame.Empty below.
                case MirAction.Revive:
                    switch (Image)
                    {
                        case (MonsterImage)11:
                            animation = MirAnimation.Transform;
                            PlayMonsterSound(SoundFile.MonsterAttack3);
                            break;
                        case (MonsterImage)12:
                            animation = MirAnimation.TransformBack;
                            PlayMonsterSound(SoundFile.MonsterAttack3);
                            break;
                        case (MonsterImage)118:
                            animation = MirAnimation.Special;
                            PlayMonsterSound(SoundFile.Miss);
                            break;
                        case (MonsterImage)120:
                        case (MonsterImage)121:
                        case (MonsterImage)123:
                        case (MonsterImage)230:
                        case (MonsterImage)231:
                        case (MonsterImage)232:
                            // Clearing Flag here means the next Standing shows the normal standing
                            // frames instead of Dormant.
                            animation = MirAnimation.Awaken;
                            Flag = false;
                            break;
                        case (MonsterImage)124:
                            PlayMonsterSound(SoundFile.MonsterAttack3);
                            animation = MirAnimation.Awaken;
                            Flag = false;
                            break;
                        case (MonsterImage)145:
                        case (MonsterImage)216:
                            animation = MirAnimation.Special;
                            PlayMonsterSound(SoundFile.MonsterAttack3);
                            break;
                    }
                    break;
            }

            // Covers two cases. In the first, no animation was picked and animation is still None;
            // this happens for a Revive on an image not listed above. In the second, the image's
            // table lacks the animation. Skeleton, for example, maps to Harvested, which in this
            // table only images 75, 76 and 77 define. Both cases get Frame.Empty instead of a
            // failed lookup.
            if (animation == MirAnimation.None || !Frames.TryGetValue(animation, out CurrentFrame))
            {
                CurrentFrame = Frame.Empty;
            }

            // CurrentAnimation keeps the chosen value even when CurrentFrame fell back to
            // Frame.Empty.
            CurrentAnimation = animation;
        }

        /// <summary>
        /// Sets ObjectArea from the body image at the current render index, after the base
        /// calculation.
        /// </summary>
        protected override void CalculateArea()
        {
            base.CalculateArea();

            // The result depends on BodyLibrary and RenderFrameIndex; a missing image yields an
            // empty rectangle.
            var mainBodyArea = DXImageLibrary.GetArea(BodyLibrary, RenderFrameIndex, true);

            var objectArea = Rectangle.Empty;

            // An empty area stays Rectangle.Empty, which makes BeginDraw and DrawStaticEffects
            // return early and MouseOver always miss because width and height are zero.
            if (!mainBodyArea.IsEmpty)
            {
                objectArea = mainBodyArea;
            }

            ObjectArea = objectArea;
        }

        /// <summary>
        /// Draws the body image for the current frame with scale, blending, opacity and poison
        /// tint, then the static overlays.
        /// </summary>
        public override void BeginDraw(bool blend)
        {
            // Nothing is drawn when the area is empty, no library is loaded, or the image or its
            // texture is unavailable.
            if (ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex, out DXImage image) || !image.TryGetTexture(out var texture))
            {
                return;
            }

            // Blending takes precedence: during a blended pass or Blend frame the TemporalFlux
            // half-opacity is not applied.
            if (blend || CurrentFrame.Blend)
            {
                Manager.Graphics.SetBlend(true, 1.0F);
            }
            else if (VisibleBuffs.Contains(BuffType.TemporalFlux))
            {
                Manager.Graphics.SetOpacity(.5F);
            }

            float ofsX = 0f;
            float ofsY = 0f;
            // Scaling grows the sprite about the origin, so the image offset relative to 24 is
            // pushed out by the extra scale. Example: Scale 1.5 and OffsetX 10 give (10 − 24) ×
            // 0.5 = −7.
            if (Scale != 1)
            {
                ofsX = (image.OffsetX - 24f) * (Scale - 1);
                ofsY = (image.OffsetY - 24f) * (Scale - 1);
            }

            // Scale is applied first and the translation second, so DrawX and DrawY with the
            // offsets are not themselves scaled.
            Manager.Graphics.Sprite.Transform = SlimDX.Matrix.Scaling(Scale, Scale, 0) * SlimDX.Matrix.Translation(DrawX + ofsX, DrawY + ofsY, 0);
            Manager.Graphics.Sprite.Draw(texture, GetPoisonColour());
            // Blend and opacity are reset every time so the next sprite drawn is unaffected by
            // this monster's state.
            Manager.Graphics.SetBlend(false);
            Manager.Graphics.SetOpacity(1F);

            // Overlays are drawn only on the non-blend pass, so a blended pass does not draw them
            // again.
            if (!blend) DrawStaticEffects();
        }

        /// <summary>
        /// Triggers projectiles, hit effects and sounds on a specific frame of the current action,
        /// after the base advances frames.
        /// </summary>
        public override void FrameChanged()
        {
            base.FrameChanged();

            switch (CurrentAction.Action)
            {
                case MirAction.RangeAttack:
                    // Range attacks act only when FrameIndex is 3; other frames of the same action
                    // do nothing here.
                    if (FrameIndex != 3) break;

                    switch (Image)
                    {
                        case (MonsterImage)2:
                            // One projectile is created per target in CurrentAction.Targets; an
                            // empty Targets list creates none.
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.MagicTreeAttack).Target = target;
                            break;
                        case (MonsterImage)67:
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.HornArcher).Target = target;
                            break;
                        case (MonsterImage)94:
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.EvilCentipede2).Target = target;
                            break;
                        case (MonsterImage)122:
                        case (MonsterImage)144:
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.IceArrowAttack).Target = target;
                            break;
                        case (MonsterImage)169:
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.FrozenWildDogFire).Target = target;
                            break;
                        case (MonsterImage)170:
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.FlamingWoomFire).Target = target;
                            break;
                    }
                    break;
                case MirAction.Spell:
                    if (FrameIndex != 3) break;
                    switch (Image)
                    {
                        case (MonsterImage)138:
                            PlayMonsterSound(SoundFile.MonsterAttack4);
                            break;
                        case (MonsterImage)145:
                            // Image 145 fires at both objects and ground points, one projectile
                            // each.
                            foreach (MapObject target in CurrentAction.Targets)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.Snake_Fly).Target = target;
                            foreach (Point targetLocation in CurrentAction.TargetLocations)
                                Projectile.CreateProjectile(Scene, this, ProjectileType.Snake_Fly).TargetLocation = targetLocation;
                            break;
                        case (MonsterImage)151:
                            // Image 151 puts one effect and one sound on each target and on each
                            // target location, so the sound plays once per hit.
                            foreach (MapObject target in CurrentAction.Targets)
                            {
                                Effect effect = Effect.CreateEffect(Scene, (EffectType)30);
                                effect.Owner = target;
                                Scene.Envir.PlaySound(SoundFile.GhostSpell, SoundType.Game);
                            }
                            foreach (Point targetLocation in CurrentAction.TargetLocations)
                            {
                                Effect effect = Effect.CreateEffect(Scene, (EffectType)30);
                                effect.Location = targetLocation;
                                Scene.Envir.PlaySound(SoundFile.GhostSpell, SoundType.Game);
                            }
                            break;
                        case (MonsterImage)152:
                            foreach (MapObject target in CurrentAction.Targets)
                            {
                                Projectile c = Projectile.CreateProjectile(Scene, this, ProjectileType.Zomba_Fly);
                                c.Target = target;
                                Scene.Envir.PlaySound(SoundFile.IncarnatedGhoulHit, SoundType.Game);
                                // The end action runs when the projectile finishes and puts the
                                // explosion effect on that target. Each foreach iteration has its
                                // own target variable, so each lambda uses its own target.
                                c.EndAction = () =>
                                {
                                    Effect effect = Effect.CreateEffect(Scene, (EffectType)21);
                                    effect.Owner = target;
                                    Scene.Envir.PlaySound(SoundFile.Explosion2, SoundType.Game);
                                };
                            }
                            // Ground-point shots from image 152 get no end action, so no explosion
                            // effect follows them.
                            foreach (Point targetLocation in CurrentAction.TargetLocations)
                            {
                                Projectile c = Projectile.CreateProjectile(Scene, this, ProjectileType.Zomba_Fly);
                                c.TargetLocation = targetLocation;
                                Scene.Envir.PlaySound(SoundFile.IncarnatedGhoulHit, SoundType.Game);
                            }
                            break;
                        case (MonsterImage)153:
                            foreach (MapObject target in CurrentAction.Targets)
                                Effect.CreateEffect(Scene, (EffectType)130).Owner = target;
                            foreach (Point targetLocation in CurrentAction.TargetLocations)
                                Effect.CreateEffect(Scene, (EffectType)130).Location = targetLocation;
                            break;
                        case (MonsterImage)154:
                            foreach (MapObject target in CurrentAction.Targets)
                            {
                                Projectile c = Projectile.CreateProjectile(Scene, this, ProjectileType.IncarnatedCentipede_Fly);
                                c.Target = target;
                                Scene.Envir.PlaySound(SoundFile.IncarnatedCentipedeHit, SoundType.Game);
                                // Image 154's end action adds a poison effect and sound to the
                                // target once the projectile finishes.
                                c.EndAction = () =>
                                {
                                    Effect.CreateEffect(Scene, (EffectType)38).Owner = target;
                                    Scene.Envir.PlaySound(SoundFile.IncarnatedCentipedePoison, SoundType.Game);
                                };
                            }
                            foreach (Point targetLocation in CurrentAction.TargetLocations)
                            {
                                Projectile c = Projectile.CreateProjectile(Scene, this, ProjectileType.IncarnatedCentipede_Fly);
                                c.TargetLocation = targetLocation;
                                Scene.Envir.PlaySound(SoundFile.IncarnatedCentipedeHit, SoundType.Game);
                            }
                            break;
                        case (MonsterImage)185:
                            foreach (MapObject target in CurrentAction.Targets)
                            {
                                Effect effect = Effect.CreateEffect(Scene, (EffectType)104);
                                // Effects on targets start 400 ms after the current game time.
                                effect.FrameStartTime = Manager.GameTime.AddMilliseconds(400);
                                effect.Owner = target;
                                Scene.Envir.PlaySound(SoundFile.GhostSpell, SoundType.Game);
                            }
                            foreach (Point targetLocation in CurrentAction.TargetLocations)
                            {
                                Effect effect = Effect.CreateEffect(Scene, (EffectType)104);
                                // Effects on ground points start at a random delay from 0 to 999
                                // ms, so they appear one after another instead of together.
                                effect.FrameStartTime = Manager.GameTime.AddMilliseconds(Random.Shared.Next(1000));
                                effect.Location = targetLocation;
                                Scene.Envir.PlaySound(SoundFile.GhostSpell, SoundType.Game);
                            }
                            break;
                    }
                    break;
                case MirAction.Attack1:
                    if (FrameIndex != 3) break;

                    // Image 13's attack hits with an effect on each target and returns before the
                    // generic attack sound below.
                    if (Image == (MonsterImage)13)
                    {
                        foreach (MapObject target in CurrentAction.Targets)
                        {
                            Effect.CreateEffect(Scene, (EffectType)30).Owner = target;
                            Scene.Envir.PlaySound(SoundFile.GhostSpell, SoundType.Game);
                        }
                        break;
                    }

                    // Every other image plays its MonsterAttack1 sound on this frame.
                    PlayMonsterSound(SoundFile.MonsterAttack1);

                    if (Image == (MonsterImage)185)
                    {
                        foreach (MapObject target in CurrentAction.Targets)
                        {
                            // Image 185 fires projectile type 14 at each target and adds the
                            // impact effect to the target when it lands.
                            Projectile c = Projectile.CreateProjectile(Scene, this, (ProjectileType)14);
                            c.Target = target;
                            c.EndAction = () =>
                            {
                                Effect.CreateEffect(Scene, (EffectType)186).Owner = target;
                            };
                        }
                        foreach (Point targetLocation in CurrentAction.TargetLocations)
                        {
                            Projectile c = Projectile.CreateProjectile(Scene, this, (ProjectileType)14);
                            c.TargetLocation = targetLocation;
                            c.Explode = true;
                            // Shots at ground points explode there and leave the impact effect on
                            // that tile. targetLocation is captured per iteration like target above.
                            c.EndAction = () =>
                            {
                                Effect effect = Effect.CreateEffect(Scene, (EffectType)186);
                                effect.Location = targetLocation;
                                effect.Process();
                            };
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws an extra blended layer over the body for a few images, taken from the same library
        /// at the current render index plus a fixed offset.
        /// </summary>
        private void DrawStaticEffects()
        {
            DXImage image;

            switch (Image)
            {
                case (MonsterImage)13:
                    // Example: image 13 at render index 5 draws library image 365. The overlay is
                    // hidden while Dead and when the area or library is missing.
                    if (CurrentAnimation == MirAnimation.Dead || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 360, out image))
                    {
                        return;
                    }
                    break;
                case (MonsterImage)171:
                case (MonsterImage)172:
                    if (CurrentAnimation == MirAnimation.Dead || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 50, out image))
                    {
                        return;
                    }
                    break;
                case (MonsterImage)145:
                    if (CurrentAnimation == MirAnimation.Dead || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 590, out image))
                    {
                        return;
                    }
                    break;
                case (MonsterImage)178:
                    if (CurrentAnimation == MirAnimation.Dead || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 40, out image))
                    {
                        return;
                    }
                    break;
                case (MonsterImage)211:
                    if (CurrentAnimation == MirAnimation.Dead || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 340, out image))
                    {
                        return;
                    }
                    break;
                // Image 214 also hides its overlay during Die, not only when Dead.
                case (MonsterImage)214:
                    if (CurrentAnimation == MirAnimation.Die || CurrentAnimation == MirAnimation.Dead || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 420, out image))
                    {
                        return;
                    }
                    break;
                // Image 225 hides its overlay during Attack3 as well as when Dead.
                case (MonsterImage)225:
                    if (CurrentAnimation == MirAnimation.Dead || CurrentAnimation == MirAnimation.Attack3 || ObjectArea.Size == Size.Empty || BodyLibrary == null || !BodyLibrary.TryGetImage(RenderFrameIndex + 500, out image))
                    {
                        return;
                    }
                    break;
                // Image 216 uses a different overlay offset per animation and draws no overlay for
                // animations not listed.
                case (MonsterImage)216:
                    if (ObjectArea.Size == Size.Empty || BodyLibrary == null)
                    {
                        return;
                    }
                    switch (CurrentAnimation)
                    {
                        case MirAnimation.Attack1:
                            if (!BodyLibrary.TryGetImage(RenderFrameIndex + 760, out image))
                            {
                                return;
                            }
                            break;
                        case MirAnimation.Special:
                        case MirAnimation.Attack3:
                            if (!BodyLibrary.TryGetImage(RenderFrameIndex + 320, out image))
                            {
                                return;
                            }
                            break;
                        case MirAnimation.Walking:
                            if (!BodyLibrary.TryGetImage(RenderFrameIndex + 580, out image))
                            {
                                return;
                            }
                            break;
                        default:
                            return;
                    }
                    break;
                // Images 123 and 232 share offset 510 for their basic animations and 430 for
                // Attack2; Dormant, Awaken and death frames get no overlay.
                case (MonsterImage)123:
                case (MonsterImage)232:
                    if (ObjectArea.Size == Size.Empty || BodyLibrary == null)
                    {
                        return;
                    }
                    switch (CurrentAnimation)
                    {
                        case MirAnimation.Standing:
                        case MirAnimation.Walking:
                        case MirAnimation.Attack1:
                        case MirAnimation.Struck:
                            if (!BodyLibrary.TryGetImage(RenderFrameIndex + 510, out image))
                            {
                                return;
                            }
                            break;
                        case MirAnimation.Attack2:
                            if (!BodyLibrary.TryGetImage(RenderFrameIndex + 430, out image))
                            {
                                return;
                            }
                            break;
                        default:
                            return;
                    }
                    break;
                default:
                    return;
            }

            // Reached only when a case above set image; no texture means no overlay.
            if (!image.TryGetTexture(out var staticEffectTex)) return;

            Manager.Graphics.SetBlend(true);

            // The translation subtracts ObjectArea's origin and adds the overlay's own offset to
            // position it against the body's area.
            Manager.Graphics.Sprite.Transform =
                SlimDX.Matrix.Translation(DrawX - ObjectArea.X + image.OffsetX, DrawY - ObjectArea.Y + image.OffsetY, 0);
            Manager.Graphics.Sprite.Draw(staticEffectTex, GetPoisonColour());

            Manager.Graphics.SetBlend(false);
        }

        /// <summary>
        /// Tests whether screen point x,y is over a visible pixel of the current body image.
        /// </summary>
        public override bool MouseOver(int x, int y)
        {
            // Converts screen coordinates to coordinates relative to the draw position.
            x -= DrawX;
            y -= DrawY;

            // Points outside the area's width and height are rejected before the pixel test.
            if (x < 0 || y < 0 || x >= ObjectArea.Width || y >= ObjectArea.Height)
            {
                return false;
            }

            // Adds the area origin back to get image coordinates. Example: DrawX 100, x 130 and
            // ObjectArea X −5 give 30 − 5 = 25.
            x += ObjectArea.X;
            y += ObjectArea.Y;


            // The final hit is the library's VisiblePixel check at the current render index, with
            // 2 as its last argument; without a library the point misses.
            if (BodyLibrary != null && BodyLibrary.VisiblePixel(RenderFrameIndex, x, y, 2))
                return true;

            return false;
        }
    }
}
