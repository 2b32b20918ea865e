using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// The attack-mode key steps to the next value and wraps after the last, PeaceSafe.
/// </summary>
public enum AttackMode
{
    Peace,
    [Description("Peace (Safe Zone)")]
    PeaceSafe,
}
