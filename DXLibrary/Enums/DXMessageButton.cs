namespace DXLibrary.Enums;

/// <summary>
/// The buttons a message box shows.
/// </summary>
[Flags]
public enum DXMessageButton
{
    None = 0,
    Ok = 1,
    Yes = 2,
    No = 4,
    Cancel = 8,

    YesNo = Yes | No,
    OKCancel = Ok | Cancel,
}
