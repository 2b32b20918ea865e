/*
 * Name a map's lighting; MapInfo.Light starts as Normal, the zero member.
 */
namespace Shared.Enums;

public enum LightSetting
{
    Normal,
    Light,
    Dawn,
}
