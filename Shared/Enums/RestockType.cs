/*
 * Name restock rules; None is 0, though goods default to Unlimited.
 */
namespace Shared.Enums;

public enum RestockType
{
    None,
    Unlimited,
}
