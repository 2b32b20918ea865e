using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// The pet-mode key steps to the next value and wraps after the last, FocusPetProtection.
/// </summary>
public enum PetMode
{
    [Description("No Mode")]
    NoMode,
    Both,
    [Description("Focus Pet Protection")]
    FocusPetProtection,
}
