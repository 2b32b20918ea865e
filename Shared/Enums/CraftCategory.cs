/*
 * Declares no members, so CraftInfo.Category starts at 0.
 */
namespace Shared.Enums;

public enum CraftCategory
{
}
