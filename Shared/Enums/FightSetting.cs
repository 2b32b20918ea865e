/*
 * Name a map's fight setting; MapInfo.Fight starts as None.
 */
namespace Shared.Enums;

public enum FightSetting
{
    None,
    NoFight,
}
