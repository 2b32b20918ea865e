namespace Shared.Enums;

public enum ScreenMode
{
    Fullscreen,
    Windowed_Decorated,
}
