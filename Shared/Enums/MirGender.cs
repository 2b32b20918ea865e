namespace Shared.Enums;

/// <summary>
/// Body images sit at 100 + (int)gender - 1, so Male is 1 and Female 2.
/// </summary>
public enum MirGender
{
    None,
    Male,
    Female,
}
