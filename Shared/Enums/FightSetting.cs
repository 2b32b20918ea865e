namespace Shared.Enums;

public enum FightSetting
{
    NoFight,
}
