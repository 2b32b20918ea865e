namespace Shared.Enums;

public enum MonsterAI
{
    GuardMob,
    NPC,
    Mob,
    RacialMonster,
    Pet,
    Custom,
    IdleWanderer,
    Guard,
    Wanderer,
}
