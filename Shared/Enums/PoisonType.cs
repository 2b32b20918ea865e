/*
 * Name poison effects; DecreaseDefence is 0 and DecreaseMagicDefence 1.
 */
namespace Shared.Enums;

public enum PoisonType
{
    DecreaseDefence,
    DecreaseMagicDefence,
}
