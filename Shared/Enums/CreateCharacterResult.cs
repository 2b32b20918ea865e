/*
 * List the outcomes of creating a character, from AlreadyExists to Success.
 */
namespace Shared.Enums;

public enum CreateCharacterResult
{
    AlreadyExists,
    MaxCharacters,
    InvalidInput,
    TooShort,
    TooLong,
    InvalidCharacter,
    Success,
}
