namespace Shared.Enums;

/// <summary>
/// The settings window offers every mode but Windowed_Decorated, so Windowed and Fullscreen are
/// the player's choice; Windowed, the first, is the default.
/// </summary>
public enum ScreenMode
{
    Windowed,
    Fullscreen,
    Windowed_Decorated,
}
