/*
 * Name monster images; None is the only member and the default.
 */
namespace Shared.Enums;

public enum MonsterImage
{
    None,
}
