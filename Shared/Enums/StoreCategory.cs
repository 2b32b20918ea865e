namespace Shared.Enums;

/// <summary>
/// All is 0 and the default. Draw is 1.
/// </summary>
public enum StoreCategory
{
    All,
    Draw,
}
