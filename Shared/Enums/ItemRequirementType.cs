using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// ExactLevel is Level | MaxLevel: the level must be at least and at most the required amount.
/// </summary>
[Flags]
public enum ItemRequirementType
{
    None = 0,
    Level = 1,
    [Description("Max Level")]
    MaxLevel = 2,
    [Description("Exact Level")]
    ExactLevel = Level | MaxLevel,
    Class = 4,
    AC = 8,
    MAC = 16,
    DC = 32,
    MC = 64,
    SC = 128,
    MR = 256,
}
