/*
 * Tests the settings and time services. Each settings test names its file with a fresh GUID so
 * runs do not collide, and deletes the file in finally. A second SettingsService built with the
 * same name reads back what the first one saved. The time test checks that CurrentTime runs at
 * GameRate times real time and stops at rate zero.
 */
using Shared.Services;
using Xunit;

namespace Game.Tests.SharedCore;

public class ServiceTests
{
    private class Sample
    {
        public string Name { get; set; }
        /// <summary>
        /// The default is not empty, so the check on [1, 2] fails if the saved list is not read
        /// back.
        /// </summary>
        public List<int> Values { get; set; } = [9];
        public TimeSpan Duration { get; set; }
    }

    [Fact]
    public void SettingsAreSavedAndReadBackByName()
    {
        LogService log = new LogService();
        string name = "SettingsTest-" + Guid.NewGuid().ToString("N");
        SettingsService settings = new SettingsService(log, name);

        try
        {
            settings.SetSetting("Sample", new Sample { Name = "a", Values = [1, 2], Duration = TimeSpan.FromMinutes(3) });
            settings.SaveSettings();

            SettingsService reloaded = new SettingsService(log, name);
            Sample sample = reloaded.GetSetting("Sample", new Sample());

            Assert.Equal("a", sample.Name);
            Assert.Equal(new List<int> { 1, 2 }, sample.Values);
            Assert.Equal(TimeSpan.FromMinutes(3), sample.Duration);
            // A key that was never saved returns the default passed in, here 7.
            Assert.Equal(7, reloaded.GetSetting("Missing", 7));
        }
        finally
        {
            File.Delete(settings.FilePath);
        }
    }

    [Fact]
    public void DamagedSettingsFileFallsBackToDefaultsAndLogs()
    {
        LogService log = new LogService();
        string name = "SettingsTest-" + Guid.NewGuid().ToString("N");
        // This first service only supplies the file path for the name. The file is then
        // overwritten with invalid JSON.
        string path = new SettingsService(log, name).FilePath;
        File.WriteAllText(path, "{ not json");

        try
        {
            SettingsService settings = new SettingsService(log, name);

            Assert.Equal("default", settings.GetSetting("Key", "default"));
            // The damaged file is logged as one exception rather than thrown, and the lookup falls
            // back to its default.
            Assert.Equal(1, log.ExceptionCount);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void TimeRunsAtGameRateWithoutJumpingWhenTheRateChanges()
    {
        TimeService time = new TimeService();
        DateTime start = new DateTime(2030, 1, 1);

        time.SetStartTime(start);
        time.GameRate = 50F;
        Thread.Sleep(100);
        DateTime fast = time.CurrentTime;

        // At rate 50, about 100 ms of real time gives roughly 5 s of game time. The check asks
        // only for 4 s to allow for sleep slack.
        Assert.True(fast - start >= TimeSpan.FromSeconds(4), $"{fast - start}");

        // Dropping the rate to 0 must not move the clock back: the frozen time is at or after the
        // last read and stays put across a 50 ms sleep.
        time.GameRate = 0F;
        DateTime frozen = time.CurrentTime;
        Thread.Sleep(50);

        Assert.True(frozen >= fast);
        Assert.Equal(frozen, time.CurrentTime);
    }
}
