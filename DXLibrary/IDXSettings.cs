using Shared.Enums;

namespace DXLibrary;

/// <summary>
/// The settings the manager and the controls read; the game's settings class supplies them.
/// </summary>
public interface IDXSettings
{
    ScreenMode ScreenMode { get; }
    bool Resizable { get; }
    bool VSync { get; }
    int ScreenWidth { get; }
    int ScreenHeight { get; }

    /// <summary>
    /// How long a texture may stay unused before the manager releases it.
    /// </summary>
    TimeSpan MemoryCacheDuration { get; }

    string DefaultFontName { get; }
    float FontScale { get; }
    bool UseTextRenderer { get; }

    bool ShowDebugLabel { get; }
    bool ClipMouse { get; }
    bool SoundInBackground { get; }
}
