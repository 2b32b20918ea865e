/*
 * Chat channel kinds; First and Last alias Normal and Map, spanning every non-None mode.
 */
namespace Game.Enums;

public enum ChatMode
{
    None,
    Normal,
    Whisper,
    Shout,
    Group,
    Guild,
    Global,
    Map,

    First = Normal,
    Last = Map,
}
