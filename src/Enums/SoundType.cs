/*
 * Sound categories; MirSound picks volume and looping from the chosen value.
 */
namespace Game.Enums
{
    public enum SoundType
    {
        None,
        Music,
        MusicLoop,
        System,
        Game
    }
}
