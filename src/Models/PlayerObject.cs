/*
 * Represents a player on the map, including heroes, built from a server ObjectPlayer snapshot.
 * Load copies the snapshot. UpdateLibraries picks the armour, hair, weapon and effect image
 * libraries from class, gender and equipment indices. SetAnimation maps each action to a frame
 * range from one of two static tables. CreateTexture composites the layers into a per-object
 * render target whenever TextureValid is cleared, and BeginDraw blits that texture plus an armour
 * effect layer. Process recomputes the name colour on each call, and the Resource_* methods
 * register the texture in Manager.DXObjects and track its cache expiry.
 */
using System.Drawing;
using DXLibrary.Controls;
using DXLibrary.Envir;
using DXLibrary.Helpers;
using DXLibrary.UserModels;
using Game.Enums;
using Game.Scenes;
using Shared.Enums;
using Shared.Network.Server;
using SlimDX;
using SlimDX.Direct3D9;

namespace Game.Models
{
    public class PlayerObject : MapObject, IDXObject
    {
        /// <summary>
        /// Backing fields for properties whose setters run a change hook only when the assigned
        /// value differs, so re-assigning the same value reloads nothing.
        /// </summary>
        private MirClass _Class;
        private MirGender _Gender;
        private int _PKPoints;

        /// <summary>
        /// Equipment indices from the server that select image libraries in UpdateLibraries; Weapon
        /// values at or above AssassinWeaponBase are treated as assassin weapons there.
        /// </summary>
        public int Armour, Weapon, Hair;
        /// <summary>
        /// Layer libraries rebuilt by UpdateLibraries; any of them may be null when no library
        /// matches, and CalculateArea and MouseOver skip null ones. WeaponLibraryLeft and
        /// WeaponLibraryRight are only set for assassins.
        /// </summary>
        public DXImageLibrary ArmourLibrary, ArmourEffectLibrary, WeaponLibrary, WeaponLibraryLeft, WeaponLibraryRight, HeadLibrary;

        /// <summary>
        /// Setting a new class re-runs UpdateLibraries through ClassChanged, because the assassin
        /// branch uses different libraries and ActiveFrames switches tables.
        /// </summary>
        public MirClass Class
        {
            get => _Class;
            set
            {
                if (_Class == value) return;
                _Class = value;

                ClassChanged();
            }
        }
        public MirGender Gender
        {
            get => _Gender;
            set
            {
                if (_Gender == value) return;
                _Gender = value;

                GenderChanged();
            }
        }
        /// <summary>
        /// Chosen in UpdateLibraries: WeaponSound plays on attack frame 2 in FrameChanged,
        /// StruckSound and DieSound play when SetAnimation starts Struck or Die.
        /// </summary>
        public SoundFile WeaponSound, StruckSound, DieSound;

        /// <summary>
        /// Evaluated on every access, so a class change takes effect at the next SetAnimation
        /// without copying tables.
        /// </summary>
        private Dictionary<MirAnimation, Frame> ActiveFrames => Class == MirClass.Assassin ? AssassinFrames : Frames;

        /// <summary>
        /// Until this time a non-assassin's Standing action is shown as the Combat1 stance;
        /// SetAction moves it 3 seconds past each Attack or Cast.
        /// </summary>
        public DateTime CombatTime { get; set; }
        public DXTexture Texture { get; set; }
        public Surface Surface { get; set; }
        /// <summary>
        /// False means the composited texture no longer matches the current frame or layers;
        /// BeginDraw calls CreateTexture to redraw it before drawing.
        /// </summary>
        public bool TextureValid { get; set; }
        public bool Brown { get; set; }
        /// <summary>
        /// Cache expiry of the render texture: set on creation, extended by Resource_Used unless it
        /// equals DateTime.MaxValue, and reset to MinValue on dispose.
        /// </summary>
        public DateTime ExpireTime { get; private set; }

        /// <summary>
        /// Setter calls the PKPointsChanged hook only on a real change; Process reads PKPoints
        /// directly for name colouring.
        /// </summary>
        public int PKPoints
        {
            get => _PKPoints;
            set
            {
                if (_PKPoints == value) return;
                _PKPoints = value;

                PKPointsChanged();
            }
        }

        public bool ShouldBlock { get; set; }
        public bool IsHero { get; set; }

        /// <summary>
        /// Dead players, the object whose name equals the user's own name, and players the server
        /// sent with Blocking false all report not blocking.
        /// </summary>
        public override bool Blocking
        {
            get { return !Dead && Name != Scene.User.Name && ShouldBlock; }
        }

        /// <summary>
        /// Weapon values from here upward map into assassin weapon indices 100 to 114 in
        /// UpdateLibraries and always get the large claw swing sound.
        /// </summary>
        public const int AssassinWeaponBase = 200;

        /// <summary>
        /// Frame table for every class except Assassin; entries are Frame(Start, Count, OffSet,
        /// delay) as rebuilt in SetAnimation. Dead starts at 539, the last of Die's four frames
        /// from 536, and Revive plays the Die range reversed. Pushed reuses Walking's frames
        /// reversed at 50 ms with FixedSpeed, Stealth reuses Walking, and DashL and DashR split
        /// Running's six frames into 128 to 130 and 131 to 133.
        /// </summary>
        private static readonly Dictionary<MirAnimation, Frame> Frames = new Dictionary<MirAnimation, Frame>
        {
            { MirAnimation.Standing, new Frame(0, 4, 8, TimeSpan.FromMilliseconds(500)) },
            { MirAnimation.Walking, new Frame(64, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Running, new Frame(128, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack1, new Frame(200, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack2, new Frame(264, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack3, new Frame(328, 8, 8, TimeSpan.FromMilliseconds(75)) },
            { MirAnimation.Spell, new Frame(392, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Revive2, new Frame(456, 2, 8, TimeSpan.FromMilliseconds(300)) },
            { MirAnimation.Combat1, new Frame(192, 1, 1, TimeSpan.FromMilliseconds(1000)) },
            { MirAnimation.Struck, new Frame(472, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Die, new Frame(536, 4, 8, TimeSpan.FromMilliseconds(150)) },
            { MirAnimation.Dead, new Frame(539, 1, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.FishingCast, new Frame(600, 4, 8, TimeSpan.FromMilliseconds(500)) },
            { MirAnimation.FishingWait, new Frame(664, 8, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.FishingMiss, new Frame(728, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.FishingCatch, new Frame(792, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Combat2, new Frame(856, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Combat3, new Frame(920, 8, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Combat4, new Frame(984, 6, 8, TimeSpan.FromMilliseconds(500)) },
            { MirAnimation.Combat5, new Frame(1048, 8, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Revive, new Frame(536, 4, 8, TimeSpan.FromMilliseconds(100)) { Reversed = true } },
            { MirAnimation.Pushed, new Frame(64, 6, 8, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true } },
            { MirAnimation.DashL, new Frame(128, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.DashR, new Frame(131, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Stealth, new Frame(64, 6, 8, TimeSpan.FromMilliseconds(100)) }
        };

        /// <summary>
        /// Assassin table: attacks start at 192, 256 and 320, Spell at 384, and Stealth has its own
        /// range at 664. Attack4 exists only here, while the fishing and Combat2 to Combat5 entries
        /// are absent, so for an assassin those animations resolve to Frame.Empty through
        /// TryGetValue in SetAnimation.
        /// </summary>
        private static readonly Dictionary<MirAnimation, Frame> AssassinFrames = new Dictionary<MirAnimation, Frame>
        {
            { MirAnimation.Standing, new Frame(0, 4, 8, TimeSpan.FromMilliseconds(500)) },
            { MirAnimation.Walking, new Frame(64, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Running, new Frame(128, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack1, new Frame(192, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack2, new Frame(256, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack3, new Frame(320, 8, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Attack4, new Frame(600, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Spell, new Frame(384, 6, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Revive2, new Frame(456, 2, 8, TimeSpan.FromMilliseconds(300)) },
            { MirAnimation.Combat1, new Frame(192, 1, 1, TimeSpan.FromMilliseconds(1000)) },
            { MirAnimation.Struck, new Frame(472, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Die, new Frame(536, 4, 8, TimeSpan.FromMilliseconds(150)) },
            { MirAnimation.Dead, new Frame(539, 1, 8, TimeSpan.FromMilliseconds(1000)) },
            { MirAnimation.Revive, new Frame(536, 4, 8, TimeSpan.FromMilliseconds(100)) { Reversed = true } },
            { MirAnimation.Pushed, new Frame(64, 6, 8, TimeSpan.FromMilliseconds(50)) { Reversed = true, FixedSpeed = true } },
            { MirAnimation.DashL, new Frame(128, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.DashR, new Frame(131, 3, 8, TimeSpan.FromMilliseconds(100)) },
            { MirAnimation.Stealth, new Frame(664, 6, 8, TimeSpan.FromMilliseconds(100)) }
        };

        public PlayerObject(GameScene scene) : base(scene)
        {
        }

        /// <summary>
        /// Fills the object from a snapshot. Appearance fields must be set before UpdateLibraries,
        /// and Dead must be set before the closing SetAction choice.
        /// </summary>
        public void Load(ObjectPlayer p)
        {
            Id = p.Id;

            MapInfo = p.MapInfo;
            Location = p.Location;
            // Starting with no pending movement, so the initial action below is placed at the
            // snapshot location.
            FinalLocation = Location;
            Direction = p.Direction;

            Name = p.Name;
            Level = p.Level;
            GuildName = p.GuildName;
            // These setters may already call UpdateLibraries while Weapon, Armour and Hair still
            // hold old or default values; the explicit call below rebuilds with the complete set.
            Gender = p.Gender;
            Class = p.Class;
            Weapon = p.Weapon;
            Armour = p.Armour;
            Hair = p.Hair;
            Health = p.Health;
            MaxHealth = p.MaxHealth;
            Light = p.Light;
            UpdateLibraries();

            Dead = p.Dead;
            PKPoints = p.PKPoints;
            Brown = p.Brown;
            ShouldBlock = p.Blocking;
            IsHero = p.IsHero;

            if (IsHero)
                NameColour = Color.ForestGreen;

            Poisons.AddRange(p.Poisons);

            // Each buff is recorded in VisibleBuffs, which Process, SetAnimation and BeginDraw
            // consult for colours, stealth frames and opacity, and its effect is applied.
            foreach (BuffType t in p.Buffs)
            {
                VisibleBuffs.Add(t);
                ApplyBuffEffect(t);
            }

            if (Dead)
                SetAction(new ActionInformation { Action = MirAction.Dead, MapInfo = MapInfo, Location = FinalLocation, Direction = Direction });
            else
            {
                SetAction(new ActionInformation { Action = MirAction.Standing, MapInfo = MapInfo, Location = FinalLocation, Direction = Direction });
                // Moves the frame clock back by a random amount in [0, TotalDelay) so players
                // loaded together don't idle in lockstep; a zero TotalDelay gives an offset of 0.
                FrameStartTime -= TimeSpan.FromTicks(Random.Shared.NextInt64(CurrentFrame.TotalDelay.Ticks));
            }
        }

        /// <summary>
        /// Clears every layer, then chooses libraries by class first, where assassins of either
        /// gender pass Gender to GetLibrary, and by gender otherwise. A gender that is neither Male
        /// nor Female leaves all layers null. Afterwards it invalidates area and texture and picks
        /// sounds.
        /// </summary>
        public void UpdateLibraries()
        {
            ArmourLibrary = null;
            ArmourEffectLibrary = null;
            WeaponLibrary = null;
            WeaponLibraryLeft = null;
            WeaponLibraryRight = null;
            HeadLibrary = null;

            if (Class == MirClass.Assassin)
            {
                ArmourLibrary = Scene.Envir.GetLibrary(DXImageFile.Humanfemale2, Armour, Gender);

                // Hair of 0 or below requests index 1, and a null result for the requested hair
                // retries index 1.
                int headIndex = Hair > 0 ? Hair : 1;
                HeadLibrary = Scene.Envir.GetLibrary(DXImageFile.Hair_Assassin, headIndex, Gender)
                    ?? Scene.Envir.GetLibrary(DXImageFile.Hair_Assassin, 1, Gender);

                // Example: Weapon 205 gives 205 - 200 + 100 = 105, Weapon 220 gives 120, which is
                // out of range and reset to 100, and any Weapon below 200, including 0, gives 100.
                // An assassin therefore always requests an index from 100 to 114.
                int weaponIndex = Weapon >= AssassinWeaponBase ? Weapon - AssassinWeaponBase + 100 : 100;
                if (weaponIndex < 100 || weaponIndex > 114)
                    weaponIndex = 100;

                WeaponLibraryLeft = Scene.Envir.GetLibrary(DXImageFile.AssassinWeapons, weaponIndex, Gender);
                WeaponLibraryRight = Scene.Envir.GetLibrary(DXImageFile.AssassinWeapons2, weaponIndex, Gender);
                // Points WeaponLibrary at the left-hand library so code that reads only
                // WeaponLibrary still sees an assassin weapon.
                WeaponLibrary = WeaponLibraryLeft;

                ArmourEffectLibrary = Scene.Envir.GetLibrary(DXImageFile.AssassinEffects, Armour, Gender);
            }
            else if (Gender == MirGender.Male)
            {
                ArmourLibrary = Scene.Envir.GetLibrary(DXImageFile.Humanmale1, Armour);
                HeadLibrary = Scene.Envir.GetLibrary(DXImageFile.Hair, Hair);
                WeaponLibrary = Scene.Envir.GetLibrary(DXImageFile.Weapon, Weapon);

                // Only Armour 9 and 10 get an effect library (indices 0 and 1); any other armour
                // leaves it null and BeginDraw skips the effect layer.
                switch (Armour)
                {
                    case 9:
                        ArmourEffectLibrary = Scene.Envir.GetLibrary(DXImageFile.HumanmaleEffects, 0);
                        break;
                    case 10:
                        ArmourEffectLibrary = Scene.Envir.GetLibrary(DXImageFile.HumanmaleEffects, 1);
                        break;
                }
            }
            else if (Gender == MirGender.Female)
            {
                ArmourLibrary = Scene.Envir.GetLibrary(DXImageFile.Humanfemale1, Armour);
                HeadLibrary = Scene.Envir.GetLibrary(DXImageFile.Hair_Female, Hair);
                WeaponLibrary = Scene.Envir.GetLibrary(DXImageFile.FemaleWeapon, Weapon);

                switch (Armour)
                {
                    case 9:
                        ArmourEffectLibrary = Scene.Envir.GetLibrary(DXImageFile.HumanfemaleEffects, 0);
                        break;
                    case 10:
                        ArmourEffectLibrary = Scene.Envir.GetLibrary(DXImageFile.HumanfemaleEffects, 1);
                        break;
                }
            }

            // Both flags are cleared so the old layer bounds and composited pixels aren't reused
            // with the new libraries.
            AreaValid = false;
            TextureValid = false;

            // Any Weapon of 200 or more uses the large claw sound; below that the table picks by
            // index, and an index not listed leaves WeaponSound at its previous value.
            if (Weapon >= AssassinWeaponBase)
                WeaponSound = SoundFile.PlayerSwingClawLarge;
            else
                switch (Weapon)
                {
                    case 0:
                    case 37:
                        WeaponSound = SoundFile.PlayerSwingSWordMedium;
                        break;
                    case 1:
                    case 22:
                    case 26:
                    case 28:
                        WeaponSound = SoundFile.PlayerSwingAxeMedium;
                        break;
                    case 3:
                    case 9:
                    case 12:
                    case 15:
                    case 18:
                    case 20:
                    case 29:
                    case 32:
                    case 34:
                    case 36:
                        WeaponSound = SoundFile.PlayerSwingBluntMedium;
                        break;
                    case 5:
                    case 14:
                    case 16:
                        WeaponSound = SoundFile.PlayerSwingClawMedium;
                        break;
                    case 4:
                    case 6:
                    case 8:
                    case 10:
                    case 19:
                    case 24:
                    case 27:
                    case 30:
                    case 31:
                    case 33:
                    case 35:
                        WeaponSound = SoundFile.PlayerSwingSpear;
                        break;
                    case 2:
                    case 13:
                        WeaponSound = SoundFile.PlayerSwingAxeLarge;
                        break;
                    case 7:
                    case 11:
                    case 17:
                    case 23:
                    case 25:
                        WeaponSound = SoundFile.PlayerSwingBluntLarge;
                        break;
                    case 21:
                        WeaponSound = SoundFile.PlayerSwingSwordLarge;
                        break;
                }

            // Any gender other than Male, including an unset one, gets the female struck and die
            // sounds.
            StruckSound = Gender == MirGender.Male ? SoundFile.MalePlayerStruck1 : SoundFile.FemalePlayerStruck1;
            DieSound = Gender == MirGender.Male ? SoundFile.MalePlayerDie1 : SoundFile.FemalePlayerDie1;

        }

        /// <summary>
        /// Name colour, first match wins. During castle war with both guild names known, ally or
        /// enemy colour ends the method. Otherwise the colour resets to white, then RedOrb gives
        /// hot pink, PK 200 or more red, guild war gives blue for the user's guild or orange for an
        /// enemy, then Brown, then PK 100 or more yellow. Example: Brown with PK 150 shows brown,
        /// Brown with PK 250 shows red.
        /// </summary>
        public override void Process()
        {
            base.Process();

            if (Scene.CastleWarActive)
            {
                var myGuild = Scene.GetMyGuildName();

                if (!string.IsNullOrEmpty(myGuild) && !string.IsNullOrEmpty(GuildName))
                {
                    // Guild names match case-insensitively here; without either guild name the
                    // normal colouring below applies even in castle war.
                    NameColour = string.Compare(GuildName, myGuild, StringComparison.OrdinalIgnoreCase) == 0
                        ? Scene.CastleWarAllyNameColor
                        : Scene.CastleWarEnemyNameColor;

                    return;
                }
            }

            NameColour = Color.White;

            if (VisibleBuffs.Any(x => x == BuffType.RedOrb))
            {
                NameColour = Color.HotPink;
                return;
            }

            if (PKPoints >= 200)
            {
                NameColour = Color.Red;
                return;
            }

            if (Scene.GuildWindow.AtWar())
            {
                // Exact, case-sensitive comparison with the user's guild, checked only while the
                // guild window reports a war.
                if (string.Compare(GuildName, Scene.User.GuildName, StringComparison.Ordinal) == 0)
                {
                    NameColour = Color.DodgerBlue;
                    return;
                }

                if (Scene.GuildWindow.IsEnemy(GuildName))
                {
                    NameColour = Color.Orange;
                    return;
                }
            }

            if (Brown)
            {
                NameColour = Color.SaddleBrown;
            }
            else if (PKPoints >= 100)
            {
                NameColour = Color.Yellow;
            }
        }

        /// <summary>
        /// Base runs first; each Attack or Cast then restarts the 3-second combat window, so
        /// repeated attacks keep the combat stance.
        /// </summary>
        protected override void SetAction(ActionInformation action)
        {
            base.SetAction(action);

            switch (action.Action)
            {
                case MirAction.Attack:
                case MirAction.Cast:
                    CombatTime = GameTime.AddSeconds(3);
                    break;
            }
        }

        /// <summary>
        /// Maps CurrentAction to an animation, plays sounds tied to starting certain actions, then
        /// resolves CurrentFrame from ActiveFrames.
        /// </summary>
        protected override void SetAnimation()
        {
            MirAnimation animation = MirAnimation.None;
            switch (CurrentAction.Action)
            {
                case MirAction.Standing:
                    animation = MirAnimation.Standing;
                    // Assassins stay in Standing while in combat even though their table holds a
                    // Combat1 entry.
                    if (GameTime < CombatTime && Class != MirClass.Assassin)
                        animation = MirAnimation.Combat1;
                    break;
                case MirAction.Pushed:
                    animation = MirAnimation.Pushed;
                    break;
                case MirAction.Moving:
                    if (Class == MirClass.Assassin)
                    {
                        // A moving assassin with Transparency or GameMaster uses Stealth frames
                        // regardless of step count or dash magic.
                        if (VisibleBuffs.Contains(BuffType.Transparency) || VisibleBuffs.Contains(BuffType.GameMaster))
                        {
                            animation = MirAnimation.Stealth;
                            break;
                        }
                    }
                    // One step is a walk or a dash step; any other step count is drawn as running.
                    if (CurrentAction.Steps == 1)
                    {
                        switch (CurrentAction.Magic)
                        {
                            case MagicType.ShoulderDash:
                            case MagicType.DragonWheel:
                                // Alternates dash frames by tile parity: (3,4) has an even Y and
                                // gives DashL, (3,5) has both coordinates odd and gives DashR, so
                                // DashR appears only when both are odd.
                                animation = CurrentAction.Location.X % 2 == 0 || CurrentAction.Location.Y % 2 == 0
                                    ? MirAnimation.DashL
                                    : MirAnimation.DashR;
                                break;
                            default:
                                animation = MirAnimation.Walking;
                                break;
                        }
                    }
                    else
                        animation = MirAnimation.Running;
                    break;
                case MirAction.Attack:
                    if (Class == MirClass.Assassin)
                    {
                        // DualWieldStrike with Extra uses Attack4, which CreateTexture pairs with
                        // the right weapon library; without Extra it uses Attack1 with the left.
                        // PoisonCloud and unlisted magic also use Attack1.
                        animation = CurrentAction.Magic switch
                        {
                            MagicType.DualWieldStrike => CurrentAction.Extra ? MirAnimation.Attack4 : MirAnimation.Attack1,
                            MagicType.CircleSlash => MirAnimation.Attack2,
                            MagicType.KillingSpell => MirAnimation.Attack3,
                            MagicType.PoisonCloud => MirAnimation.Attack1,
                            _ => MirAnimation.Attack1
                        };
                    }
                    else
                    {
                        animation = MirAnimation.Attack1;
                    }
                    // Healing is delivered as an Attack action here, so its gendered cast sound is
                    // played from this case.
                    if (CurrentAction.Magic == MagicType.Healing)
                    {
                        if (Gender == MirGender.Male)
                            Scene.Envir.PlaySound(SoundFile.MaleCast4, Enums.SoundType.Game);
                        else
                            Scene.Envir.PlaySound(SoundFile.FemaleCast4, Enums.SoundType.Game);
                    }
                    break;
                case MirAction.AttackRange:
                    animation = MirAnimation.Attack1;
                    break;
                case MirAction.Cast:
                    animation = MirAnimation.Spell;

                    // FireBurst keeps the Spell frames and adds a gendered cast sound;
                    // ThunderStrike replaces them with Attack3.
                    switch (CurrentAction.Magic)
                    {
                        case MagicType.FireBurst:
                            if (Gender == MirGender.Male)
                                Scene.Envir.PlaySound(SoundFile.BurstMaleCast, Enums.SoundType.Game);
                            else
                                Scene.Envir.PlaySound(SoundFile.BurstFemaleCast, Enums.SoundType.Game);

                            break;
                        case MagicType.ThunderStrike:
                            animation = MirAnimation.Attack3;
                            break;
                    }
                    break;
                case MirAction.Die:
                    Scene.Envir.PlaySound(DieSound, Enums.SoundType.Game);
                    animation = MirAnimation.Die;
                    break;
                case MirAction.Dead:
                    animation = MirAnimation.Dead;
                    break;
                case MirAction.Revive:
                    animation = MirAnimation.Revive;
                    break;
                case MirAction.Struck:
                    Scene.Envir.PlaySound(StruckSound, Enums.SoundType.Game);
                    animation = MirAnimation.Struck;
                    break;
            }

            // None means no case matched, e.g. an unlisted action; that, like an animation absent
            // from the table, yields Frame.Empty.
            if (animation == MirAnimation.None)
                CurrentFrame = Frame.Empty;
            else if (!ActiveFrames.TryGetValue(animation, out CurrentFrame))
                CurrentFrame = Frame.Empty;
            else if (Class == MirClass.Assassin && CurrentAction.Magic == MagicType.DualWieldStrike && CurrentFrame.Count > 0)
            {
                // Rebuilds the assassin DualWieldStrike frame with the same Start, Count and
                // OffSet but a 50 ms delay; the Count check leaves an empty frame alone.
                CurrentFrame = new Frame(CurrentFrame.Start, CurrentFrame.Count, CurrentFrame.OffSet, TimeSpan.FromMilliseconds(50));
            }

            // CurrentAnimation keeps the requested value even when CurrentFrame fell back to
            // Frame.Empty; BeginDraw tests it for Standing.
            CurrentAnimation = animation;
        }

        /// <summary>
        /// Draws the guild name under the name label at the label height minus 7, e.g. height 20
        /// gives offset 13; without a label the guild name is drawn at offset 0.
        /// </summary>
        public override void DrawName()
        {
            int offsetY = 0;
            if (DrawLabel(Name, FontStyle.Regular, 12, 0, NameColour) is DXLabelControl label)
                offsetY = (int)label.Height - 7;
            DrawLabel(GuildName, FontStyle.Regular, 12, offsetY, NameColour);
        }

        /// <summary>
        /// Skips drawing entirely when CalculateArea found no layer bounds, which also avoids
        /// creating a zero-sized texture.
        /// </summary>
        public override void BeginDraw(bool blend = false)
        {
            if (ObjectArea.Size == Size.Empty) return;

            if (!TextureValid) CreateTexture();

            // Blending takes priority, then Transparency at 0.2 opacity, then GameMaster at 0.5;
            // both settings are reset after the body blit so the effect layer and later sprites
            // start from defaults.
            if (blend)
                Manager.Graphics.SetBlend(true, 1F);
            else if (VisibleBuffs.Contains(BuffType.Transparency))
                Manager.Graphics.SetOpacity(0.2F);
            else if (VisibleBuffs.Contains(BuffType.GameMaster))
                Manager.Graphics.SetOpacity(0.5F);

            // The texture holds ObjectArea shifted to its own origin, so it is placed at DrawX and
            // DrawY without further offset.
            Manager.Graphics.Sprite.Transform = Matrix.Translation(DrawX, DrawY, 0);
            Manager.Graphics.Sprite.Draw(Texture, GetPoisonColour());

            Manager.Graphics.SetBlend(false);
            Manager.Graphics.SetOpacity(1F);

            if (ArmourEffectLibrary != null)
            {
                int index = RenderFrameIndex;
                // While standing, the effect ignores RenderFrameIndex and cycles 4 frames at 6 per
                // second per direction. Example: Direction 3 at 2.5 s gives 25,000,000 / 1,666,666
                // = 15, then 15 % 4 = 3, so index (3 - 1) * 8 + 3 = 19.
                if (CurrentAnimation == MirAnimation.Standing)
                    index = (((int)Direction - 1) * 8) + (int)((Manager.GameTime.Ticks / (TimeSpan.TicksPerSecond / 6)) % 4);

                if (ArmourEffectLibrary.TryGetImage(index, out DXImage image) && image.TryGetTexture(out DXTexture texture))
                {
                    Manager.Graphics.SetBlend(true, 0.5F);
                    // The effect is drawn straight to the screen rather than into the texture, so
                    // it applies its own image offsets relative to the ObjectArea origin, blended
                    // at 0.5.
                    Manager.Graphics.Sprite.Transform = Matrix.Translation(DrawX + image.OffsetX - ObjectArea.X, DrawY + image.OffsetY - ObjectArea.Y, 0);
                    Manager.Graphics.Sprite.Draw(texture, GetPoisonColour());
                    Manager.Graphics.SetBlend(false);
                    Manager.Graphics.SetOpacity(1F);
                }
            }            
        }

        /// <summary>
        /// Redraws all layers into the render target. The texture is recreated only when it is
        /// missing or its size no longer matches ObjectArea, with Resource_Dispose unregistering
        /// the old one and Resource_Created registering the new one.
        /// </summary>
        private void CreateTexture()
        {
            if (Texture is null || Texture.Width != ObjectArea.Width || Texture.Height != ObjectArea.Height)
            {
                Resource_Dispose();

                Texture = new DXTexture(Manager.Graphics.Device, ObjectArea.Width, ObjectArea.Height,
                    1, Usage.RenderTarget, Format.A8R8G8B8, Pool.Default);

                Surface = Texture.GetSurfaceLevel(0);

                Resource_Created();
            }

            TextureValid = true;

            // The previous target is restored at the end, so drawing after this continues on the
            // surface it was using.
            Surface oldSurface = Manager.Graphics.CurrentSurface;
            Manager.Graphics.SetSurface(Surface);
            // Clearing to 0 leaves pixels no layer covers fully transparent in the A8R8G8B8
            // texture.
            Manager.Graphics.Device.Clear(ClearFlags.Target, 0, 0, 0);

            var direction = Direction;

            if (Class == MirClass.Assassin)
            {
                // The left hand strikes when DualWieldStrike has no Extra flag, matching Attack1
                // in SetAnimation; with Extra it is the right hand and Attack4.
                bool leftAttack = CurrentAction.Magic == MagicType.DualWieldStrike && !CurrentAction.Extra;

                // Only the striking weapon's library is drawn, once under the body and head and
                // again over them.
                if (CurrentAction.Magic == MagicType.DualWieldStrike)
                {
                    var weaponLibrary = leftAttack ? WeaponLibraryLeft : WeaponLibraryRight;
                    DrawImage(weaponLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    DrawImage(ArmourLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    DrawImage(HeadLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    DrawImage(weaponLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                }
                else
                {
                    // Both weapons go under the body, then one is redrawn on top: the right weapon
                    // when facing DownLeft, Left, UpLeft or Up, the left weapon otherwise.
                    DrawImage(WeaponLibraryLeft, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    DrawImage(WeaponLibraryRight, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    DrawImage(ArmourLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    DrawImage(HeadLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);

                    if (direction is MirDirection.DownLeft or MirDirection.Left or MirDirection.UpLeft or MirDirection.Up)
                        DrawImage(WeaponLibraryRight, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                    else
                        DrawImage(WeaponLibraryLeft, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                }
            }
            else
            {
                // The weapon goes beneath the armour and head when facing Right, Down, DownRight
                // or UpRight, and on top when facing DownLeft, Left, UpLeft or Up.
                if (direction is MirDirection.Right or MirDirection.Down or MirDirection.DownRight or MirDirection.UpRight)
                    DrawImage(WeaponLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);

                DrawImage(ArmourLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
                DrawImage(HeadLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);

                direction = Direction;
                if (direction is MirDirection.DownLeft or MirDirection.Left or MirDirection.UpLeft or MirDirection.Up)
                    DrawImage(WeaponLibrary, RenderFrameIndex, -ObjectArea.X, -ObjectArea.Y, Color.White);
            }

            Manager.Graphics.SetSurface(oldSurface);
        }

        /// <summary>
        /// Replaces ObjectArea with the union of every non-null layer's bounds for the current
        /// frame; the armour effect is drawn separately and not included. If no layer has bounds,
        /// the area stays empty and BeginDraw draws nothing.
        /// </summary>
        protected override void CalculateArea()
        {
            base.CalculateArea();

            Rectangle area = Rectangle.Empty;
            area = UnionArea(area, SafeGetArea(ArmourLibrary));
            area = UnionArea(area, SafeGetArea(WeaponLibrary));
            area = UnionArea(area, SafeGetArea(WeaponLibraryLeft));
            area = UnionArea(area, SafeGetArea(WeaponLibraryRight));
            area = UnionArea(area, SafeGetArea(HeadLibrary));

            ObjectArea = area;
        }

        /// <summary>
        /// Empty rectangles are skipped because Rectangle.Union with (0,0,0,0) would stretch to the
        /// origin: Empty with (10,20,30,40) would become (0,0,40,60) instead of (10,20,30,40).
        /// </summary>
        private static Rectangle UnionArea(Rectangle current, Rectangle area)
        {
            if (area.IsEmpty)
                return current;

            return current.IsEmpty ? area : Rectangle.Union(current, area);
        }

        /// <summary>
        /// A null library, or a read past the end of the library's stream, yields an empty
        /// rectangle so that layer drops out of the area instead of throwing.
        /// </summary>
        private Rectangle SafeGetArea(DXImageLibrary library)
        {
            if (library == null)
                return Rectangle.Empty;

            try
            {
                return DXImageLibrary.GetArea(library, RenderFrameIndex, true);
            }
            catch (EndOfStreamException)
            {
                return Rectangle.Empty;
            }
        }

        public override void FrameChanged()
        {
            base.FrameChanged();

            switch (CurrentAction.Action)
            {
                case MirAction.Attack:
                    // The swing sound plays on the third frame of Attack and AttackRange rather
                    // than at the start.
                    if (FrameIndex == 2)
                        Scene.Envir.PlaySound(WeaponSound, Enums.SoundType.Game);
                    break;
                case MirAction.AttackRange:
                    if (FrameIndex == 2)
                        Scene.Envir.PlaySound(WeaponSound, Enums.SoundType.Game);
                    break;
            }
            // Each frame change invalidates the composite so BeginDraw redraws the new frame.
            TextureValid = false;
        }
        /// <summary>
        /// Gender and class select different libraries, so both hooks rebuild them; both are
        /// virtual for subclasses.
        /// </summary>
        protected virtual void GenderChanged()
        {
            UpdateLibraries();
        }

        protected virtual void ClassChanged()
        {
            UpdateLibraries();
        }
        /// <summary>
        /// Empty hook called by the PKPoints setter on change; Process colours by PKPoints on its
        /// own.
        /// </summary>
        protected virtual void PKPointsChanged()
        {

        }

        /// <summary>
        /// Releases the texture and surface, marks the composite invalid and unregisters from
        /// Manager.DXObjects. Both disposals are null-conditional, so the call also works when
        /// nothing is allocated.
        /// </summary>
        public void Resource_Dispose()
        {
            ExpireTime = DateTime.MinValue;

            Texture?.Dispose();
            Surface?.Dispose();

            Texture = null;
            Surface = null;
            TextureValid = false;

            Manager.DXObjects.Remove(this);
        }

        /// <summary>
        /// Extends expiry to MemoryCacheDuration past the current GameTime; a MaxValue expiry is
        /// left as it is.
        /// </summary>
        public void Resource_Used()
        {
            if (ExpireTime != DateTime.MaxValue)
                ExpireTime = GameTime.Add(Manager.Settings.MemoryCacheDuration);
        }

        /// <summary>
        /// Starts the expiry clock and registers this object in Manager.DXObjects, undone by
        /// Resource_Dispose.
        /// </summary>
        public void Resource_Created()
        {
            ExpireTime = GameTime.Add(Manager.Settings.MemoryCacheDuration);

            Manager.DXObjects.Add(this);
        }

        /// <summary>
        /// Converts the point to object-local coordinates and rejects it outside ObjectArea, then
        /// tests each layer for a visible pixel of the current frame; the armour effect layer is
        /// not hit-tested.
        /// </summary>
        public override bool MouseOver(int x, int y)
        {
            x -= DrawX;
            y -= DrawY;

            if (x < 0 || y < 0 || x >= ObjectArea.Width || y >= ObjectArea.Height)
                return false;

            // Adding the area origin undoes CreateTexture's -ObjectArea offsets. Example: DrawX
            // 100, ObjectArea.X -20, mouse x 110 gives local 10, then image x -10.
            x += ObjectArea.X;
            y += ObjectArea.Y;

            if (ArmourLibrary != null && ArmourLibrary.VisiblePixel(RenderFrameIndex, x, y))
                return true;

            if (WeaponLibrary != null && WeaponLibrary.VisiblePixel(RenderFrameIndex, x, y))
                return true;

            if (WeaponLibraryLeft != null && WeaponLibraryLeft.VisiblePixel(RenderFrameIndex, x, y))
                return true;

            if (WeaponLibraryRight != null && WeaponLibraryRight.VisiblePixel(RenderFrameIndex, x, y))
                return true;

            if (HeadLibrary != null && HeadLibrary.VisiblePixel(RenderFrameIndex, x, y))
                return true;

            return false;
        }
    }
}
