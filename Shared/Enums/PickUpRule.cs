/*
 * Include shares Never's value 2, so the two cannot be told apart.
 */
namespace Shared.Enums;

public enum PickUpRule
{
    None,
    Always,
    Never,
    Include = Never,
    IncludeNoStat,
}
