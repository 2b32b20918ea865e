/*
 * Name item rarities; Common is the only member and the default.
 */
namespace Shared.Enums;

public enum ItemRarity
{
    Common,
}
