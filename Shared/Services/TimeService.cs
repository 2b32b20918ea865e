using System.Diagnostics;

namespace Shared.Services;

/// <summary>
/// A clock that runs from a start time at GameRate times real speed.
/// </summary>
public class TimeService
{
    private readonly object Sync = new object();
    private readonly Stopwatch Stopwatch = Stopwatch.StartNew();
    private DateTime StartTime = DateTime.Now;

    public DateTime CurrentTime
    {
        get
        {
            lock (Sync)
                return StartTime + TimeSpan.FromTicks((long)(Stopwatch.Elapsed.Ticks * (double)GameRate));
        }
    }

    /// <summary>
    /// Changing the rate keeps the current time and only changes how fast it runs from now on.
    /// </summary>
    public float GameRate
    {
        get;
        set
        {
            lock (Sync)
            {
                StartTime += TimeSpan.FromTicks((long)(Stopwatch.Elapsed.Ticks * (double)field));
                Stopwatch.Restart();
                field = value;
            }
        }
    } = 1F;

    /// <summary>
    /// Sets the current time, for example to the server's clock.
    /// </summary>
    public void SetStartTime(DateTime time)
    {
        lock (Sync)
        {
            StartTime = time;
            Stopwatch.Restart();
        }
    }
}
