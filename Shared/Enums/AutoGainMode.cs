namespace Shared.Enums;

public enum AutoGainMode
{
}
