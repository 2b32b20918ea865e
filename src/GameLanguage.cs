using Shared.Enums;

namespace Game;

/// <summary>
/// Reads game terms that a player types in.
/// </summary>
public static class GameLanguage
{
    /// <summary>
    /// The class a typed name stands for ("warrior", " Taoist "); case and surrounding spaces
    /// are ignored, and anything that is not a class name gives MirClass.None.
    /// </summary>
    public static MirClass ConvertClassFromText(string text)
    {
        return Enum.TryParse(text?.Trim(), true, out MirClass value) && Enum.IsDefined(typeof(MirClass), value) && !int.TryParse(text.Trim(), out _)
            ? value
            : MirClass.None;
    }
}
