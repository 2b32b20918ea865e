using Shared.Enums;

namespace Shared.Helpers;

/// <summary>
/// Each sound's file under the audio folder: "&lt;Name&gt;.wav", and for a monster's own sound
/// "Monster\&lt;image&gt;\&lt;Name&gt;.wav".
/// </summary>
public sealed class SoundPathTable
{
    public bool TryGetValue(SoundFile file, out string path)
    {
        int id = (int)file;

        if (id >= Globals.MonsterSoundBase)
        {
            int image = (id - Globals.MonsterSoundBase) / 50;
            SoundFile sound = (SoundFile)((id - Globals.MonsterSoundBase) % 50);

            path = sound >= SoundFile.PreBattle1 && sound <= SoundFile.MonsterDisappear
                ? Path.Combine("Monster", image.ToString(), sound + ".wav")
                : null;
        }
        else
        {
            path = Enum.IsDefined(typeof(SoundFile), file) && file != SoundFile.None ? file + ".wav" : null;
        }

        return path != null;
    }
}
