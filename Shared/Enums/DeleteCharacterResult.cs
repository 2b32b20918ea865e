/*
 * List the outcomes of deleting a character; Success comes before InvalidCharacter.
 */
namespace Shared.Enums;

public enum DeleteCharacterResult
{
    DoesNotExist,
    TempDeleted,
    NotInStory,
    Success,
    InvalidCharacter,
}
