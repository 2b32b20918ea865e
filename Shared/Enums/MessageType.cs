/*
 * List the kinds of message, numbered by position from System at 0 to GoldChanges at 18.
 */
namespace Shared.Enums;

public enum MessageType
{
    System,
    Normal,
    Hint,
    Announcement,
    WhisperIn,
    WhisperOut,
    wMentor,
    Group,
    Cross,
    Guild,
    Guide,
    Relationship,
    Shout,
    Map,
    Global,
    Combat,
    ItemGain,
    Experience,
    GoldChanges,
}
