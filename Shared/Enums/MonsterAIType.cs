namespace Shared.Enums;

public enum MonsterAIType
{
    Guard,
    Mongolian,
}
