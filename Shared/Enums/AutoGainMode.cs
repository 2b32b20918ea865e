using System.ComponentModel;

namespace Shared.Enums;

/// <summary>
/// Whether a group shares the experience its members gain: the leader picks it in the group window,
/// beside "Share experience with the group".
/// </summary>
public enum AutoGainMode
{
    [Description("Not Shared")]
    Individual,
    [Description("Shared Evenly")]
    Even,
}
