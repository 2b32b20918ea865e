namespace Shared.Enums;

/// <summary>
/// List login outcomes; Success is 0, so a default LoginResult is Success.
/// </summary>
public enum LoginResult
{
    Success,
    AccountNotExists,
    WrongPassword,
    Banned,
    AlreadyLoggedIn,
}
