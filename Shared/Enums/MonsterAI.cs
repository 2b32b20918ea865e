namespace Shared.Enums;

/// <summary>
/// The automation also tests AI by number: 1 and 2 are the two kinds of guard (see MonsterAIType),
/// 3 (NPC) and 5 are never attacked, 10 to 13 are pet kinds; the named values keep clear of those.
/// </summary>
public enum MonsterAI
{
    Mob = 0,
    Guard = 1,
    NPC = 3,
    Pet = 6,
    GuardMob = 7,
    RacialMonster = 8,
    Wanderer = 14,
    IdleWanderer = 15,
    Custom = 16,
}
