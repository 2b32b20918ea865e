/*
 * Name the icons a MovementInfo row can show; Regular is 0.
 */
namespace Shared.Enums;

public enum MapIcon
{
    Regular,
    House,
    Cave,
    DownStairs,
    UpStairs,
    Dungeon,
    Down,
    Up,
    Left,
    Right,
    Left_Right,
}
