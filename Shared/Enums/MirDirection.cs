namespace Shared.Enums;

/// <summary>
/// Clockwise from Up and one-based: the map turns a clockwise angle a into (MirDirection)(1 + a / 45),
/// and sprite frames are laid out from ((int)Direction - 1).
/// </summary>
public enum MirDirection
{
    Up = 1,
    UpRight,
    Right,
    DownRight,
    Down,
    DownLeft,
    Left,
    UpLeft,
}
