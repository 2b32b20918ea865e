using System.IO;

namespace DXLibrary.Sound;

/// <summary>
/// System.Media plays a wave file at full volume, so the volume is applied to the samples.
/// </summary>
public static class WaveVolume
{
    /// <summary>
    /// A copy of a PCM wave file (8 or 16 bits) with every sample scaled by volume / 100, or null
    /// when the bytes are not such a file.
    /// </summary>
    public static byte[] Apply(byte[] wave, int volume)
    {
        if (wave.Length < 12 || System.Text.Encoding.ASCII.GetString(wave, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(wave, 8, 4) != "WAVE")
            return null;

        byte[] result = (byte[])wave.Clone();
        float scale = Math.Max(0, Math.Min(100, volume)) / 100F;
        int bitsPerSample = 0;

        for (int position = 12; position + 8 <= wave.Length;)
        {
            string id = System.Text.Encoding.ASCII.GetString(wave, position, 4);
            int size = BitConverter.ToInt32(wave, position + 4);
            int start = position + 8;
            int end = Math.Min(wave.Length, start + size);

            if (id == "fmt ")
            {
                if (BitConverter.ToInt16(wave, start) != 1) return null;
                bitsPerSample = BitConverter.ToInt16(wave, start + 14);
            }
            else if (id == "data")
            {
                if (bitsPerSample == 16)
                {
                    for (int i = start; i + 1 < end; i += 2)
                    {
                        short sample = (short)(BitConverter.ToInt16(wave, i) * scale);
                        result[i] = (byte)sample;
                        result[i + 1] = (byte)(sample >> 8);
                    }
                }
                else if (bitsPerSample == 8)
                {
                    for (int i = start; i < end; i++)
                        result[i] = (byte)(128 + (wave[i] - 128) * scale);
                }
                else return null;

                return result;
            }

            position = start + size + (size & 1);
        }

        return null;
    }
}
