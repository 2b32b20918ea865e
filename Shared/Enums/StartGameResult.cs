/*
 * List the outcomes of entering the game; Success is last, at 7.
 */
namespace Shared.Enums;

public enum StartGameResult
{
    NoCharacter,
    NotInStory,
    DisconnectedUser,
    Banned,
    BannedPermanently,
    BannedWithReason,
    NotConnected,
    Success,
}
