/*
 * Builds a floating information panel for the magic held in MouseMagic and places it next to the
 * control under the mouse. Any earlier panel is disposed first, and the method stops there when no
 * magic is set. Otherwise it stacks these children in InfoDisplayControl with a running vertical
 * cursor: an icon, the name, a learned or level line, a separator and a description label. The
 * description's translation key and parameters come from a switch over the magic type, fed by the
 * user's stats, the learned level and looked-up item ids. Optional cost and class-requirement
 * lines follow, and the panel is then sized from its children and kept inside the scene bounds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DXLibrary;
using DXLibrary.Controls;
using DXLibrary.Controls.HUD;
using DXLibrary.Scenes;
using Shared;
using Shared.DbModels;
using Shared.Enums;
using Shared.Models;
using MouseButtons = System.Windows.Forms.MouseButtons;

namespace Game.Scenes;

public partial class GameScene : DXSceneControl
{
    /// <summary>
    /// Rebuilds the panel from scratch on every call and reads the shared state MouseMagic, Magics,
    /// User, BuffWindow, Envir and Manager.MouseControl. Once MouseMagic is non-null, User is
    /// dereferenced without a null check in most switch branches and in the cost and class lines,
    /// so User must already be set whenever a magic is hovered.
    /// </summary>
    private void CreateMagicDisplayControl()
    {
        // The old panel is disposed and the field cleared before the null check, so calling this
        // with MouseMagic null simply removes any panel on screen and leaves the field null.
        InfoDisplayControl?.Dispose();
        InfoDisplayControl = null;

        if (MouseMagic == null)
            return;

        // The 100 by 100 size is only a starting value. Width and Height are recomputed from the
        // children at the end of the method, once every label's size is known.
        InfoDisplayControl = new DXControl(this)
        {
            BackColour = Color.FromArgb(220, 0, 24, 48),
            Width = 100,
            Height = 100,
            CanMove = true,
            CanSort = true,
            IsInteractable = false,
            IsLayer = true,
            BorderColour = Color.Yellow
        };

        // The icon frame is picked by casting the magic's type enum to int. The image library's
        // frame order must therefore follow the MagicType enum order.
        DXImageControl iconImage = new DXImageControl(InfoDisplayControl)
        {
            X = 5,
            Width = 40,
            Y = 5,
            Height = 40,
            Library = Envir.GetLibrary(DXImageFile.Magic),
            Index = (int)MouseMagic.Type,
            UseOffSet = false
        };

        // The name sits 10 pixels to the right of the icon's right edge and is top-aligned with
        // it. The labels below copy this label's settings, so its placement anchors the whole
        // header.
        DXLabelControl nameLabel = new DXLabelControl(InfoDisplayControl)
        {
            X = iconImage.Area.Right + 10,
            Y = iconImage.Y,
            Text = Envir.Language.GetName(MouseMagic),
            FontColour = Color.White,
            FontSize = 20
        };

        // Looks up the user's own entry for this magic by comparing its Info to MouseMagic. A null
        // result means the magic is not learned, which drives both the label below and the level
        // of 0 used by every formula.
        UserMagic mgc = Magics.FirstOrDefault(x => x.Info == MouseMagic);

        if (mgc == null)
        {
            // The not-learned line starts from the name label's settings through CopyFrom and then
            // overrides position, text key, colour and size. The overrides must come after
            // CopyFrom or they would be replaced by the name label's values.
            DXLabelControl not_learned = new DXLabelControl(InfoDisplayControl);
            not_learned.CopyFrom(nameLabel);
            not_learned.Y = nameLabel.Area.Bottom;
            not_learned.TranslationKey = LanguageKey.MagicNotLearned;
            not_learned.FontColour = Color.Red;
            not_learned.FontSize = 12;
        }
        else
        {
            // Same CopyFrom-then-override pattern as the not-learned branch, but showing the
            // learned level in green.
            DXLabelControl levelLabel = new DXLabelControl(InfoDisplayControl);
            levelLabel.CopyFrom(nameLabel);
            levelLabel.Y = nameLabel.Area.Bottom;
            levelLabel.Text = $"{Envir.Language[LanguageKey.Level]}: {mgc.Level}";
            levelLabel.FontColour = Color.Green;
            levelLabel.FontSize = 14;
        }

        // startY is the vertical cursor for everything below the header. It starts 10 pixels under
        // the icon's bottom edge, and each added row advances it by that row's height plus a small
        // gap.
        float startY = iconImage.Area.Bottom + 10;

        // A one-pixel-high line, centred through XPercent and XPivot at 0.5 and spanning 75% of
        // the panel width, drawn in the panel's border colour.
        DXControl seperatorPanel = new DXControl(InfoDisplayControl)
        {
            XPercent = 0.5f,
            XPivot = 0.5f,
            WidthPercent = 0.75f,
            Y = startY,
            Height = 1,
            BorderColour = InfoDisplayControl.BorderColour,
        };

        // Leaves 6 pixels between the separator and the description text.
        startY += 6;

        // The description label is centred horizontally as a control and its text is centred
        // inside it. Its Y is fixed here, but its height is only known after the switch sets the
        // text, which is why startY is advanced after the switch.
        DXLabelControl mainLabel = new DXLabelControl(InfoDisplayControl)
        {
            XPercent = 0.5f,
            XPivot = 0.5f,
            Y = startY,
            TextXPivot = 0.5f,
            TextXPercent = 0.5f,
        };

        // Colours are turned into ARGB ints once so that the cases can place them in the object
        // arrays next to numbers and strings. Many cases reuse the same few colours.
        int orange = Color.Orange.ToArgb();
        int blue = Color.Cyan.ToArgb();
        int gold = Color.Gold.ToArgb();
        int dodge = Color.DeepSkyBlue.ToArgb();
        int coral = Color.Coral.ToArgb();
        int green = Color.Lime.ToArgb();
        int red = Color.IndianRed.ToArgb();
        int chartreuse = Color.Chartreuse.ToArgb();
        int tan = Color.Bisque.ToArgb();

        // Unlearned magic is described at level 0. For example, Thrusting then shows level * 3 =
        // 0, and HellFire shows 2, 3 and 120.
        int level = mgc?.Level ?? 0;

        // Each id is the first item whose Effect matches, or -1 when no such item exists, and it
        // is passed as a long parameter to the descriptions that mention that item. Each of these
        // four lines scans the item list separately.
        long healSpellItemId = Envir.Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.HealSpellGem)?.Id ?? -1;
        long antiPoisonSpellItemId = Envir.Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.AntiPoisonSpellGem)?.Id ?? -1;
        long spiritTalismanItemId = Envir.Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.SpiritTalisman)?.Id ?? -1;
        long essenceOfPurityItemId = Envir.Context.GetItems<ItemInfo>().FirstOrDefault(x => x.Effect == ItemEffect.PurificationTalisman)?.Id ?? -1;

        // Every case sets mainLabel.TranslationKey, and most also fill TranslationParameters. The
        // arrays are positional, so reordering one changes which value lands in each slot of that
        // key's text. Only the default branch writes plain Text instead.
        switch (MouseMagic.Type)
        {
            case MagicType.Fencing:
                // Fencing shows the user's current MinAC and MaxAC unchanged, without any level
                // scaling.
                int minDefence = User.Stats[StatType.MinAC];
                int maxDefence = User.Stats[StatType.MaxAC];
                mainLabel.TranslationKey = LanguageKey.MagicDescFencing;
                mainLabel.TranslationParameters = [
                    dodge,
                    minDefence,
                    maxDefence,
                ];
                break;
            case MagicType.Slaying:
                mainLabel.TranslationKey = LanguageKey.MagicDescSlaying;
                break;
            case MagicType.Thrusting:
                mainLabel.TranslationKey = LanguageKey.MagicDescThrusting;
                // The stat name is passed as a localised string from GetEnumDescription rather
                // than as the enum itself. The number is level * 3, so 0, 3, 6 and 9 for levels 0
                // to 3.
                mainLabel.TranslationParameters = [
                    orange,
                    gold,
                    Envir.Language.GetEnumDescription(StatType.AttackSpeed),
                    level * 3,
                ];
                break;
            case MagicType.HalfMoon:
                // Both values add the same level + 5 to an AC stat. For example, MinAC 10 and
                // MaxAC 14 at level 2 give 17 and 21.
                int halfMoonTargets = User.Stats[StatType.MinAC] + level + 5;
                int halfMoonReload = User.Stats[StatType.MaxAC] + level + 5;
                mainLabel.TranslationKey = LanguageKey.MagicDescHalfMoon;
                mainLabel.TranslationParameters = [
                    orange,
                    gold,
                    Envir.Language.GetEnumDescription(StatType.AttackSpeed),
                    level,
                    dodge,
                    halfMoonTargets,
                    halfMoonReload
                ];
                break;
            case MagicType.ShoulderDash:
                // Integer division is applied after the multiply. For example, MinAC 10 at level 2
                // gives 10 * 3 / 4 = 30 / 4 = 7, with the remainder dropped.
                int shoulderChance = User.Stats[StatType.MinAC] * (level + 1) / 4;
                int shoulderReload = User.Stats[StatType.MaxAC] * (level + 1) / 4;
                mainLabel.TranslationKey = LanguageKey.MagicDescShoulderDash;
                mainLabel.TranslationParameters = [
                    blue,
                    dodge,
                    shoulderChance,
                    shoulderReload,
                ];
                break;
            case MagicType.TwinDrakeBlade:
                // Scales AC by (level + 3) / 10 using integer maths. For example, MinAC 10 at
                // level 2 gives 50 / 10 = 5, and MaxAC 13 gives 65 / 10 = 6.
                int drakeChance = User.Stats[StatType.MinAC] * (level + 3) / 10;
                int drakeReload = User.Stats[StatType.MaxAC] * (level + 3) / 10;
                mainLabel.TranslationKey = LanguageKey.MagicDescTwinDrakeBlade;
                mainLabel.TranslationParameters = [
                    blue,
                    dodge,
                    drakeChance,
                    drakeReload,
                ];
                break;
            case MagicType.FlamingSword:
                mainLabel.TranslationKey = LanguageKey.MagicDescFlamingSword;
                // Shows the level, level + 3 and the user's level minus one, so a level 2 magic
                // for a level 40 user gives 2, 5 and 39.
                mainLabel.TranslationParameters = [
                    gold,
                    level,
                    level + 3,
                    blue,
                    User.Level - 1
                ];
                break;
            case MagicType.LionRoar:
                // This is 90% of AC, truncated: MinAC 15 gives 135 / 10 = 13.
                int lionMinPower = User.Stats[StatType.MinAC] * 9 / 10;
                int lionMaxPower = User.Stats[StatType.MaxAC] * 9 / 10;
                mainLabel.TranslationKey = LanguageKey.MagicDescLionRoar;
                mainLabel.TranslationParameters = [
                    dodge,
                    lionMinPower,
                    lionMaxPower,
                ];
                break;
            case MagicType.CrossHalfMoon:
                mainLabel.TranslationKey = LanguageKey.MagicDescCrossHalfMoon;
                // Only the user's level enters here, offset by 11, so a level 40 user sees 51.
                mainLabel.TranslationParameters = [
                    blue,
                    User.Level + 11
                ];
                break;
            case MagicType.BladeAvalanche:
                // Adds a truncated bonus to the base AC. For example, MinAC 10 at level 1 gives 10
                // + (int)(10 * 2 * 0.4) = 10 + 8 = 18.
                int bladeMin = User.Stats[StatType.MinAC] + (int)(User.Stats[StatType.MinAC] * (1 + level) * 0.4F);
                int bladeMax = User.Stats[StatType.MaxAC] + (int)(User.Stats[StatType.MaxAC] * (1 + level) * 0.4F);
                mainLabel.TranslationKey = LanguageKey.MagicDescBladeAvalanche;
                mainLabel.TranslationParameters = [
                    dodge,
                    bladeMin,
                    bladeMax,
                ];
                break;
            case MagicType.DragonRise:
                mainLabel.TranslationKey = LanguageKey.MagicDescDragonRise;
                mainLabel.TranslationParameters = [
                    gold,
                    (level + 5),
                    blue,
                    (User.Level + 3)
                ];
                break;
            case MagicType.FlashDash:
                // Same shape as TwinDrakeBlade but with (level + 4). MinAC 10 at level 2 gives 60
                // / 10 = 6.
                int flashMin = User.Stats[StatType.MinAC] * (level + 4) / 10;
                int flashMax = User.Stats[StatType.MaxAC] * (level + 4) / 10;
                mainLabel.TranslationKey = LanguageKey.MagicDescFlashDash;
                mainLabel.TranslationParameters = [
                    blue,
                    dodge,
                    flashMin,
                    flashMax,
                ];
                break;
            case MagicType.Ninjutsu:
                // The minimum is a flat 8 plus MinAC. In the maximum, User.Level / 20 truncates
                // before it joins level. For example, MinAC 10, MaxAC 20, level 2 and user level
                // 40 give 12 + 3 * 4 = 24, then 24 * 20 / 30 = 16, then 16 + 10 = 26, then 26 * 15
                // / 10 = 39.
                int ninMin = 8 + User.Stats[StatType.MinAC];
                int ninMax = ((12 + (3 * (level + User.Level / 20))) * User.Stats[StatType.MaxAC] / 30 + User.Stats[StatType.MinAC]) * 15 / 10;
                mainLabel.TranslationKey = LanguageKey.MagicDescNinjutsu;
                mainLabel.TranslationParameters = [
                    dodge,
                    ninMin,
                    ninMax,
                ];
                break;
            case MagicType.HellFire:
                mainLabel.TranslationKey = LanguageKey.MagicDescHellFire;
                mainLabel.TranslationParameters = [
                    chartreuse,
                    Envir.Language.GetEnumDescription(StatType.AllMagicDefence),
                    2 + level * 2,
                    3 + level * 3,
                    gold,
                    120 + level * 60
                ];
                break;
            case MagicType.Transparency:
                mainLabel.TranslationKey = LanguageKey.MagicDescTransparency;
                mainLabel.TranslationParameters = [
                    dodge,
                    Envir.Language.GetEnumDescription(StatType.MagicAttack),
                    1 + level,
                    4 + level * 4,
                    gold,
                    120 + level * 60,
                ];
                break;
            case MagicType.TemptationOfFire:
                // The pattern used by most spell cases from here on: a user stat plus the magic's
                // own power for the current level, taken from GetMinPower and GetMaxPower. For
                // example, MinSC 10 with a GetMinPower result of 8 shows 18.
                int fireMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int fireMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescTemptationOfFire;
                mainLabel.TranslationParameters = [
                    coral,
                    fireMin,
                    fireMax,
                ];
                break;
            case MagicType.ElectricShock:
                mainLabel.TranslationKey = LanguageKey.MagicDescElectricShock;
                mainLabel.TranslationParameters = [
                    gold,
                    level,
                    level + 3,
                    blue,
                    User.Level - 1,
                ];
                break;
            case MagicType.Repulsion:
                mainLabel.TranslationKey = LanguageKey.MagicDescRepulsion;
                // Shows the user's level plus 2.
                mainLabel.TranslationParameters = [
                    blue,
                    User.Level + 2
                ];
                break;
            case MagicType.FireBounce:
                int bounceMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int bounceMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescFireBounce;
                mainLabel.TranslationParameters = [
                    coral,
                    bounceMin,
                    bounceMax,
                ];
                break;
            case MagicType.FireWall:
                int wallMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int wallMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescFireWall;
                mainLabel.TranslationParameters = [
                    coral,
                    wallMin,
                    wallMax,
                ];
                break;
            case MagicType.ThunderStrike:
                int thunderMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int thunderMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescThunderStrike;
                mainLabel.TranslationParameters = [
                    coral,
                    thunderMin,
                    thunderMax,
                ];
                break;
            case MagicType.FrostNova:
                int frostNovaMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int frostNovaMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescFrostNova;
                mainLabel.TranslationParameters = [
                    coral,
                    frostNovaMin,
                    frostNovaMax,
                ];
                break;
            case MagicType.AirBlast:
                int airMin = User.Stats[StatType.MinSC] * 8 / 10 + MouseMagic.GetMinPower(level);
                int airMax = User.Stats[StatType.MaxSC] * 8 / 10 + MouseMagic.GetMaxPower(level);
                // The duration starts from 10 * (level + 1) / 4 seconds plus the SC stat and is
                // clamped to between 5 and 60 seconds before formatting. For example, level 3
                // gives 40 / 4 = 10, and MinSC 20 makes 30 seconds, while MaxSC 60 would make 70
                // and is capped at 60.
                string airMinSecs = Functions.GetString(TimeSpan.FromSeconds(Math.Min(60, Math.Max(5, (10 * (level + 1) / 4) + User.Stats[StatType.MinSC]))));
                string airMaxSecs = Functions.GetString(TimeSpan.FromSeconds(Math.Min(60, Math.Max(5, (10 * (level + 1) / 4) + User.Stats[StatType.MaxSC]))));
                mainLabel.TranslationKey = LanguageKey.MagicDescAirBlast;
                mainLabel.TranslationParameters = [
                    coral,
                    airMin,
                    airMax,
                    gold,
                    airMinSecs,
                    airMaxSecs
                ];
                break;
            case MagicType.IceStorm:
                int iceMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int iceMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescIceStorm;
                mainLabel.TranslationParameters = [
                    coral,
                    iceMin,
                    iceMax,
                ];
                break;
            case MagicType.LightningBallSorcery:
                int lightningBallMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int lightningBallMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescLightningBall;
                mainLabel.TranslationParameters = [
                    coral,
                    lightningBallMin,
                    lightningBallMax,
                ];
                break;
            case MagicType.ChainLightning:
                int chainLightningMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int chainLightningMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescChainLightning;
                mainLabel.TranslationParameters = [
                    coral,
                    chainLightningMin,
                    chainLightningMax,
                ];
                break;
            case MagicType.MagicShield:
                mainLabel.TranslationKey = LanguageKey.MagicDescMagicShield;
                mainLabel.TranslationParameters = [
                    chartreuse,
                    0.10F + (level * 0.08F),
                    gold,
                    Functions.GetString(TimeSpan.FromSeconds(15 + User.Stats[StatType.MinSC])),
                    Functions.GetString(TimeSpan.FromSeconds(15 + User.Stats[StatType.MaxSC])),
                ];
                break;
            case MagicType.LightningBall:
                mainLabel.TranslationKey = LanguageKey.MagicDescLightningBallWizardry;
                // Shows the user's level plus 1.
                mainLabel.TranslationParameters = [
                    blue,
                    User.Level + 1
                ];
                break;
            case MagicType.ExplosiveTalisman:
                int talismanMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int talismanMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescExplodingTalisman;
                mainLabel.TranslationParameters = [
                    coral,
                    talismanMin,
                    talismanMax,
                    red,
                    (level +1) * 0.07F,
                ];
                break;
            case MagicType.Teleport:
                int teleportMin = User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level);
                int teleportMax = User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescTeleport;
                mainLabel.TranslationParameters = [
                    coral,
                    teleportMin,
                    teleportMax,
                ];
                break;
            case MagicType.Blink:
                int blinkMin = User.Stats[StatType.MinSC]+ MouseMagic.GetMinPower(level);
                int blinkMax = User.Stats[StatType.MaxSC]+ MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescBlink;
                mainLabel.TranslationParameters = [
                    coral,
                    blinkMin,
                    blinkMax,
                ];
                break;
            case MagicType.StormEscape:
                mainLabel.TranslationKey = LanguageKey.MagicDescStormEscape;
                mainLabel.TranslationParameters = [
                    15 - level * 2,
                ];
                break;
            case MagicType.Meditation:
                // level * 12 / 10 truncates, so level 3 adds only 3. For the maximum with MinSC
                // 10, MaxSC 20 and level 3: ((12 + 15) * 20 + 12 * 3 * 10) / 10 = (540 + 360) / 10
                // = 90.
                int meditationMin = User.Stats[StatType.MinSC] + (level * 12 / 10);
                int meditationMax = (((12 + (5 * level)) * User.Stats[StatType.MaxSC]) + (12 * level * User.Stats[StatType.MinSC])) / 10;
                mainLabel.TranslationKey = LanguageKey.MagicDescMeditation;
                mainLabel.TranslationParameters = [
                    coral,
                    meditationMin,
                    meditationMax
                ];
                break;
            case MagicType.FireBang:
                // The stat-plus-power sum is doubled after adding. For example, 10 + 8 gives 36.
                int fireBangMin = (User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level)) * 2;
                int fireBangMax = (User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level)) * 2;
                mainLabel.TranslationKey = LanguageKey.MagicDescFireBang;
                mainLabel.TranslationParameters = [
                    coral,
                    fireBangMin,
                    fireBangMax
                ];
                break;
            case MagicType.MPEater:
                // The same sum multiplied by 6, so 10 + 8 gives 108.
                int mpEaterMin = (User.Stats[StatType.MinSC] + MouseMagic.GetMinPower(level)) * 6;
                int mpEaterMax = (User.Stats[StatType.MaxSC] + MouseMagic.GetMaxPower(level)) * 6;
                mainLabel.TranslationKey = LanguageKey.MagicDescMPEater;
                mainLabel.TranslationParameters = [
                    coral,
                    mpEaterMin,
                    mpEaterMax
                ];
                break;
            case MagicType.Healing:
                // Luck counts twice on top of the MC stat and the magic power. For example, MinMC
                // 20, Luck 3 and power 8 give 34.
                int healMin = User.Stats[StatType.MinMC] + (User.Stats[StatType.Luck] * 2) + MouseMagic.GetMinPower(level);
                int healMax = User.Stats[StatType.MaxMC] + (User.Stats[StatType.Luck] * 2) + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescHealing;
                mainLabel.TranslationParameters = [
                    red,
                    healMin,
                    healMax,
                ];
                break;
            case MagicType.ImmortalSkin:
                mainLabel.TranslationKey = LanguageKey.MagicDescImmortalSkin;
                mainLabel.TranslationParameters = [
                    orange,
                    gold,
                    Envir.Language.GetEnumDescription(StatType.AttackSpeed),
                    level * 3,
                ];
                break;
            case MagicType.MassHealing:
                // Durations in seconds are the MC stat plus magic power, formatted by
                // Functions.GetString.
                string massMinSecs = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC] + MouseMagic.GetMinPower(level)));
                string massMaxSecs = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] + MouseMagic.GetMaxPower(level)));
                mainLabel.TranslationKey = LanguageKey.MagicDescMassHealing;
                mainLabel.TranslationParameters = [
                    healSpellItemId,
                    chartreuse,
                    antiPoisonSpellItemId,
                    green,
                    (int)((User.Stats[StatType.MinMC] + User.Stats[StatType.MaxMC]) / 30F + level * 0.4F) + 1,
                    gold,
                    massMinSecs,
                    massMaxSecs,
                ];
                break;
            case MagicType.HealingGem:
                // Uses the same stat-plus-power rule as the SC spells, but with MC stats. The item
                // id is -1 when no SpiritTalisman item exists.
                int healingGemMin = User.Stats[StatType.MinMC] + MouseMagic.GetMinPower(level);
                int healingGemMax = User.Stats[StatType.MaxMC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescHealingGem;
                mainLabel.TranslationParameters = [
                    green,
                    healingGemMin,
                    healingGemMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.FireFlower:
                mainLabel.TranslationKey = LanguageKey.MagicDescFireFlower;
                mainLabel.TranslationParameters = [
                    spiritTalismanItemId
                ];
                break;
            case MagicType.GreaterHealing:
                // Luck * 2 is added inside the seconds, so the shown duration grows by 2 seconds
                // per point of luck.
                string greaterHealingMin = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC] + MouseMagic.GetMinPower(level) + User.Stats[StatType.Luck] * 2));
                string greaterHealingMax = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] + MouseMagic.GetMaxPower(level) + User.Stats[StatType.Luck] * 2));
                mainLabel.TranslationKey = LanguageKey.MagicDescGreaterHealing;
                mainLabel.TranslationParameters = [
                    gold,
                    greaterHealingMin,
                    greaterHealingMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.Resilience:
                string resilienceMin = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC] + MouseMagic.GetMinPower(level) + User.Stats[StatType.Luck] * 2));
                string resilienceMax = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] + MouseMagic.GetMaxPower(level) + User.Stats[StatType.Luck] * 2));
                mainLabel.TranslationKey = LanguageKey.MagicDescResilience;
                mainLabel.TranslationParameters = [
                    gold,
                    resilienceMin,
                    resilienceMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.MassObliteration:
                // MC is doubled and Luck counts five times. User.Level / 5 truncates, so a level
                // 47 user shows 9.
                string obliterationFull = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC]* 2 + MouseMagic.GetMinPower(level) + User.Stats[StatType.Luck] * 5));
                string obliterationHalf = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] * 2 + MouseMagic.GetMaxPower(level) + User.Stats[StatType.Luck] * 5));
                mainLabel.TranslationKey = LanguageKey.MagicDescMassObliteration;
                mainLabel.TranslationParameters = [
                    tan,
                    Envir.Language.GetEnumDescription(StatType.AllMagicAttack),
                    User.Level / 5,
                    gold,
                    obliterationFull,
                    obliterationHalf,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.EnergyRepulsor:
                // Same formulas as MassObliteration, but the stat name shown is AllMagicDefence.
                string energyRepulsorMin = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC] * 2 + MouseMagic.GetMinPower(level) + User.Stats[StatType.Luck] * 5));
                string energyRepulsorMax = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] * 2 + MouseMagic.GetMaxPower(level) + User.Stats[StatType.Luck] * 5));
                mainLabel.TranslationKey = LanguageKey.MagicDescEnergyRepulsor;
                mainLabel.TranslationParameters = [
                    tan,
                    Envir.Language.GetEnumDescription(StatType.AllMagicDefence),
                    User.Level / 5,
                    gold,
                    energyRepulsorMin,
                    energyRepulsorMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.SpellTrigger:
                mainLabel.TranslationKey = LanguageKey.MagicDescSpellTrigger;
                mainLabel.TranslationParameters = [
                    gold,
                    level,
                    level +3,
                    blue,
                    User.Level -1
                ];
                break;
            case MagicType.FatalSword:
                // MC / 2 truncates before adding power and luck. For example, MinMC 15 contributes
                // 7.
                string fatalSwordMin = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC] / 2 + MouseMagic.GetMinPower(level) + User.Stats[StatType.Luck]));
                string fatalSwordMax = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] / 2 + MouseMagic.GetMaxPower(level) + User.Stats[StatType.Luck]));
                mainLabel.TranslationKey = LanguageKey.MagicDescFatalSword;
                mainLabel.TranslationParameters = [
                    gold,
                    fatalSwordMin,
                    fatalSwordMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.DelayedExplosion:
                mainLabel.TranslationKey = LanguageKey.MagicDescDelayedExplosion;
                mainLabel.TranslationParameters = [
                    gold,
                    Math.Min(100, 40 + level * 20 + User.Stats[StatType.Luck] * 2)
                ];
                break;
            case MagicType.ProtectionField:
                int protMin = User.Stats[StatType.MinMC] + User.Stats[StatType.Luck] * 2 + MouseMagic.GetMinPower(level);
                int protMax = User.Stats[StatType.MaxMC] + User.Stats[StatType.Luck] * 2 + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescProtectionField;
                mainLabel.TranslationParameters = [
                    red,
                    protMin,
                    protMax,
                ];
                break;
            case MagicType.Rage:
                // Reads the MaxMC value stored on an active Rage buff, or 0 when there is no such
                // buff or it has no stats. This value is subtracted below.
                int rageStacks = BuffWindow.Buffs.Keys.FirstOrDefault(x => x.BuffType == BuffType.Rage)?.Stats?[StatType.MaxMC] ?? 0;
                // The result lies between 1 and 10. For example, MaxMC 30 with 0 stacks gives 29 /
                // 7 + 1 = 5, and MaxMC 100 gives 15, capped at 10. C# division truncates toward
                // zero, so a sum of -1 still yields 1.
                int rageMinPower = Math.Min(10, (User.Stats[StatType.MaxMC] - rageStacks - 1) / 7 + 1);
                string rageMinSecs = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MinMC] * 2 + MouseMagic.GetMinPower(level) + User.Stats[StatType.Luck] * 5));
                string rageMaxSecs = Functions.GetString(TimeSpan.FromSeconds(User.Stats[StatType.MaxMC] * 2 + MouseMagic.GetMaxPower(level) + User.Stats[StatType.Luck] * 5));
                mainLabel.TranslationKey = LanguageKey.MagicDescRage;
                mainLabel.TranslationParameters = [
                    dodge,
                    Envir.Language.GetEnumDescription(StatType.MagicAttack),
                    coral,
                    Envir.Language.GetEnumDescription(StatType.MagicDefence),
                    green,
                    Envir.Language.GetEnumDescription(StatType.MaxMagicAttack),
                    rageMinPower,
                    gold,
                    rageMinSecs,
                    rageMaxSecs,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.FrostCrunch:
                mainLabel.TranslationKey = LanguageKey.MagicDescFrostCrunch;
                mainLabel.TranslationParameters = [
                    spiritTalismanItemId
                ];
                break;
            case MagicType.MagicResistance:
                mainLabel.TranslationKey = LanguageKey.MagicDescMagicResistance;
                mainLabel.TranslationParameters = [
                    gold,
                    10-level,
                    red,
                    0.10F+ (level * 0.15),
                    essenceOfPurityItemId
                ];
                break;
            case MagicType.PoisonField:
                mainLabel.TranslationKey = LanguageKey.MagicDescPoisonField;
                mainLabel.TranslationParameters = [
                    spiritTalismanItemId
                ];
                break;
            case MagicType.Vampirism:
                // (MC + level) / 2 truncates before adding power. For example, MinMC 15 at level 2
                // gives 17 / 2 = 8, plus power.
                string vampMin = Functions.GetString(TimeSpan.FromSeconds((User.Stats[StatType.MinMC] + level) / 2 + MouseMagic.GetMinPower(level)));
                string vampMax = Functions.GetString(TimeSpan.FromSeconds((User.Stats[StatType.MaxMC] + level) / 2 + MouseMagic.GetMaxPower(level)));
                mainLabel.TranslationKey = LanguageKey.MagicDescVampirism;
                mainLabel.TranslationParameters = [
                    dodge,
                    Envir.Language.GetEnumDescription(StatType.MagicAttack),
                    coral,
                    Envir.Language.GetEnumDescription(StatType.MagicDefence),
                    green,
                    Envir.Language.GetEnumDescription(StatType.MaxMagicAttack),
                    0.07F + (level * 0.06F),
                    gold,
                    vampMin,
                    vampMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.SoulFireball:
                int soulMin = User.Stats[StatType.MinMC] + MouseMagic.GetMinPower(level);
                int soulMax = User.Stats[StatType.MaxMC] + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescSoulFireball;
                mainLabel.TranslationParameters = [
                    green,
                    soulMin,
                    soulMax,
                    spiritTalismanItemId
                ];
                break;
            case MagicType.Magnetic:
                // Halves MC with truncation and adds power. The first value shown is level + 6.
                int magneticMin = (User.Stats[StatType.MinMC] / 2) + MouseMagic.GetMinPower(level);
                int magneticMax = (User.Stats[StatType.MaxMC] / 2) + MouseMagic.GetMaxPower(level);
                mainLabel.TranslationKey = LanguageKey.MagicDescMagnetic;
                mainLabel.TranslationParameters = [
                    gold,
                    level + 6,
                    green,
                    magneticMin,
                    magneticMax,
                    antiPoisonSpellItemId
                ];
                break;
            case MagicType.ShadowStep:
                mainLabel.TranslationKey = LanguageKey.MagicDescShadowStep;
                mainLabel.TranslationParameters = [
                    Color.Lime.ToArgb()
                ];
                break;
            case MagicType.SwiftBlade:
                mainLabel.TranslationKey = LanguageKey.MagicDescSwiftBlade;
                mainLabel.TranslationParameters = [
                    Color.Orange.ToArgb(),
                    90 + level * 5
                ];
                break;
            case MagicType.VenomEdge:
                mainLabel.TranslationKey = LanguageKey.MagicDescVenomEdge;
                mainLabel.TranslationParameters = [
                    Color.Lime.ToArgb(),
                    30 + level * 5
                ];
                break;
            case MagicType.Concealment:
                mainLabel.TranslationKey = LanguageKey.MagicDescConcealment;
                break;
            case MagicType.LastStand:
                mainLabel.TranslationKey = LanguageKey.MagicDescLastStand;
                mainLabel.TranslationParameters = [
                    Color.Lime.ToArgb(),
                    300 + level * 60
                ];
                break;
            case MagicType.Sidestep:
                mainLabel.TranslationKey = LanguageKey.MagicDescSidestep;
                break;
            case MagicType.Backstab:
                mainLabel.TranslationKey = LanguageKey.MagicDescBackstab;
                break;
            case MagicType.SmokeBomb:
                mainLabel.TranslationKey = LanguageKey.MagicDescSmokeBomb;
                break;
            case MagicType.Ambush:
                mainLabel.TranslationKey = LanguageKey.MagicDescAmbush;
                break;
            case MagicType.PhantomStrike:
                mainLabel.TranslationKey = LanguageKey.MagicDescPhantomStrike;
                break;
            case MagicType.BloodPact:
                mainLabel.TranslationKey = LanguageKey.MagicDescBloodPact;
                mainLabel.TranslationParameters = [
                    Color.Lime.ToArgb()
                ];
                break;
            case MagicType.Frenzy:
                mainLabel.TranslationKey = LanguageKey.MagicDescFrenzy;
                mainLabel.TranslationParameters = [
                    Color.Lime.ToArgb(),
                    45 + level * 5
                ];
                break;
            case MagicType.Vanish:
                mainLabel.TranslationKey = LanguageKey.MagicDescVanish;
                break;
            case MagicType.DeathMark:
                mainLabel.TranslationKey = LanguageKey.MagicDescDeathMark;
                break;
            case MagicType.SoulReaper:
                mainLabel.TranslationKey = LanguageKey.MagicDescSoulReaper;
                break;
            default:
                // Any magic type without a case gets its raw enum name with a fixed English suffix
                // in place of a translated description.
                mainLabel.Text = $"{MouseMagic.Type} - To be added";
                break;
        }

        // Must run after the switch, because the label's height depends on the text that was just
        // set.
        startY += mainLabel.Height + 3;

        // A learned magic's own cost takes priority. When the magic is not learned, the cost falls
        // back to the base cost on MouseMagic.
        int cost = mgc?.Cost ?? MouseMagic.Cost;

        // The second separator and its rows appear only when there is something to show: a class
        // restriction, a positive cost, or both.
        if (MouseMagic.RequiredClass != RequiredMirClass.All || cost > 0)
        {
            DXControl seperator2Panel = new DXControl(InfoDisplayControl)
            {
                XPercent = 0.5f,
                XPivot = 0.5f,
                WidthPercent = 0.75f,
                Y = startY,
                Height = 1,
                BorderColour = InfoDisplayControl.BorderColour,
            };

            startY += 6;

            if (cost > 0)
            {
                // Turns the cost red when current mana cannot pay it. The amount and MP name are
                // wrapped in a <C=...> tag carrying that colour's ARGB value, while the prefix
                // stays white.
                Color color = User.CurrentMana < cost ? Color.IndianRed : Color.MediumSlateBlue;
                DXLabelControl costLabel = new DXLabelControl(InfoDisplayControl)
                {
                    XPercent = 0.5f,
                    XPivot = 0.5f,
                    Y = startY,
                    Text = $"{Envir.Language[LanguageKey.Cost]}  <C={color.ToArgb()}>{cost} {Envir.Language.GetEnumDescription(StatType.MP)}</C>",
                    FontColour = Color.White,
                };

                startY += costLabel.Height + 3;
            }

            if (MouseMagic.RequiredClass != RequiredMirClass.All)
            {
                // The class name is white when Functions.IsCorrectClass accepts the user's class
                // for this requirement, and red otherwise.
                Color color = Functions.IsCorrectClass(User.Class, MouseMagic.RequiredClass) ? Color.White : Color.Red;
                DXLabelControl classRequirementLabel = new DXLabelControl(InfoDisplayControl)
                {
                    XPercent = 0.5f,
                    XPivot = 0.5f,
                    Y = startY,
                    Text = $"{Envir.Language[LanguageKey.ClassRequirement]}  <C={color.ToArgb()}>{Envir.Language.GetEnumDescription(MouseMagic.RequiredClass)}</C>",
                };

                startY += classRequirementLabel.Height + 3;
            }
        }

        // Width is first the rightmost child edge plus 5. It is then raised to at least 230 and to
        // at least the widest child plus 10. For example, a rightmost edge of 180 gives 185, which
        // is then raised to 230.
        InfoDisplayControl.Width = InfoDisplayControl.Children.Max(x => x.Area.Right) + 5;
        InfoDisplayControl.Width = Math.Max(Math.Max(230, InfoDisplayControl.Width), InfoDisplayControl.Children.Max(x => x.Width) + 10);
        // Height is the lowest child bottom plus a 5-pixel margin. This uses the startY-based
        // placements made above.
        InfoDisplayControl.Height = InfoDisplayControl.Children.Max(x => x.Area.Bottom) + 5;

        // With no control under the mouse the position is not set here, and the panel keeps
        // whatever X and Y it was given at creation.
        if (Manager.MouseControl != null)
        {
            PointF p = Manager.MouseControl.LocationToScene();

            // Prefers the right side of the hovered control and flips to its left when the panel
            // would pass the scene width. For example, with p.X 900, control width 40, panel width
            // 230 and scene width 1024, the sum is 1175, so X becomes 900 - 230 - 10 = 660.
            if (p.X + Manager.MouseControl.Width + InfoDisplayControl.Width + 5 <= Width)
                InfoDisplayControl.X = p.X + Manager.MouseControl.Width + 5 + 2;
            else
                InfoDisplayControl.X = p.X - InfoDisplayControl.Width - 10;

            // Shows the panel 5 pixels below the control's top when it fits. Otherwise it pins the
            // panel 10 pixels above the scene's bottom edge rather than flipping above the
            // control.
            if (p.Y + InfoDisplayControl.Height + 5 <= Height)
                InfoDisplayControl.Y = p.Y + 5;
            else
                InfoDisplayControl.Y = Height - InfoDisplayControl.Height - 10;
        }
    }
}
