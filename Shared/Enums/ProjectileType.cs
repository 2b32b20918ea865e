/*
 * List projectile kinds, numbered by position from MagicTreeAttack at 0 to SoulOrbReturn at 21;
 * inserting a member renumbers every one after it.
 */
namespace Shared.Enums;

public enum ProjectileType
{
    MagicTreeAttack,
    HornArcher,
    EvilCentipede2,
    IceArrowAttack,
    FrozenWildDogFire,
    FlamingWoomFire,
    Snake_Fly,
    Zomba_Fly,
    IncarnatedCentipede_Fly,
    Corpse,
    MagicArrow,
    MagicArrowSplashNothing,
    TargetedCloud,
    FireBall,
    Foresight,
    GreatFoxSpirit,
    TemptationOfBlood,
    HallOfIllusion,
    Extinguishment,
    FireWall,
    SoulOrb,
    SoulOrbReturn,
}
