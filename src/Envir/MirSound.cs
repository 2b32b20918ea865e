/*
 * Wraps a DXSound and tags it with a SoundType, which sets its starting volume from the
 * environment's settings and whether it loops.
 */
using DXLibrary.Envir;
using Game.Enums;

namespace Game.Envir;

public class MirSound : DXSound
{
    public SoundType Type { get; set; }
    public MirSound(GEnvir envir, string fileName, SoundType type)
        : base(envir.DXManager, fileName)
    {
        Type = type;
        switch (type)
        {
            case SoundType.System:
                Volume = envir.Settings.SystemVolume;
                break;
            case SoundType.Music:
                Volume = envir.Settings.MusicVolume;
                break;
            case SoundType.MusicLoop:
                // Only MusicLoop sets Loop here; Music shares its volume but leaves Loop
                // untouched.
                Loop = true; 
                Volume = envir.Settings.MusicVolume;
                break;
            case SoundType.Game:
                Volume = envir.Settings.GameVolume;
                break;
            default:
                // None, or any value outside the four named kinds, falls back to volume 50.
                Volume = 50;
                break;
        }
    }
}
