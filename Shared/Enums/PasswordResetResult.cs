/*
 * List the outcomes of a password reset; Success is 0.
 */
namespace Shared.Enums;

public enum PasswordResetResult
{
    Success,
    AccountNotExists,
    KeyNotValid,
}
