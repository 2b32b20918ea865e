using System.IO;
using System.Media;
using System.Windows.Forms;
using DXLibrary.Sound;

namespace DXLibrary.Envir;

/// <summary>
/// A wave file played through System.Media. A missing or unreadable file plays nothing.
/// </summary>
public class DXSound
{
    private SoundPlayer _player;
    private bool _playing;
    private bool _playInBackground;

    public DXManager Manager { get; }
    public string FileName { get; }

    /// <summary>
    /// 0 to 100; applied when the sound is next loaded, or at once through <see cref="UpdateVolume"/>.
    /// </summary>
    public int Volume { get; set; } = 100;

    /// <summary>
    /// Repeats the sound until <see cref="Stop"/> is called.
    /// </summary>
    public bool Loop { get; set; }

    public DXSound(DXManager manager, string fileName)
    {
        Manager = manager;
        FileName = fileName;
        _playInBackground = manager.Settings.SoundInBackground;
    }

    public void Play()
    {
        if (!_playInBackground && Form.ActiveForm != Manager.RenderControl) return;

        if (_player == null)
        {
            if (!File.Exists(FileName)) return;

            byte[] wave = WaveVolume.Apply(File.ReadAllBytes(FileName), Volume);
            if (wave == null) return;

            _player = new SoundPlayer(new MemoryStream(wave));
        }

        if (Loop)
            _player.PlayLooping();
        else
            _player.Play();

        _playing = true;
    }

    public void Stop()
    {
        _player?.Stop();
        _playing = false;
    }

    /// <summary>
    /// Reloads the sound at the current <see cref="Volume"/>; a looping sound that was playing
    /// carries on at the new volume.
    /// </summary>
    public void UpdateVolume()
    {
        bool resume = _playing && Loop;

        _player?.Stop();
        _player?.Dispose();
        _player = null;
        _playing = false;

        if (resume) Play();
    }

    /// <summary>
    /// Takes up the settings' SoundInBackground: without it the sound plays only while the game
    /// window is active.
    /// </summary>
    public void UpdateFlags()
    {
        _playInBackground = Manager.Settings.SoundInBackground;

        if (!_playInBackground && Form.ActiveForm != Manager.RenderControl)
            Stop();
    }
}
