namespace DXLibrary.Scenes;

/// <summary>
/// Counts the frames drawn in each second of game time.
/// </summary>
public sealed class FrameCounter
{
    private int _count;
    private DateTime _nextTime;

    /// <summary>
    /// Frames drawn during the last whole second.
    /// </summary>
    public int FPS { get; private set; }

    public void Tick(DateTime now)
    {
        _count++;

        if (now < _nextTime) return;

        FPS = _count;
        _count = 0;
        _nextTime = now.AddSeconds(1);
    }
}
