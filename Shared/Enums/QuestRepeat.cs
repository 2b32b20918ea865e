/*
 * Name quest repeat rules; None is the only member and the default.
 */
namespace Shared.Enums;

public enum QuestRepeat
{
    None,
}
