/*
 * List the actions an object can take, numbered from Standing at 0 to AttackRange at 17.
 */
namespace Shared.Enums;

public enum MirAction
{
    Standing,
    Moving,
    Pushed,
    Attack,
    RangeAttack,
    Spell,
    Magic,
    Struck,
    Die,
    Dead,
    Attack1,
    Revive,
    Walking,
    Skeleton,
    Appear,
    Disappear,
    Cast,
    AttackRange,
}
