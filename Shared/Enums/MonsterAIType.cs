namespace Shared.Enums;

/// <summary>
/// The guard kinds of MonsterAI, which the maps colour yellow.
/// </summary>
public static class MonsterAIType
{
    public const MonsterAI Guard = MonsterAI.Guard;
    public const MonsterAI Mongolian = (MonsterAI)2;
}
