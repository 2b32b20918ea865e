using System.Collections.Concurrent;

namespace Shared.Services;

/// <summary>
/// Collects messages and exceptions for the game to show, and appends each to Log.txt beside the
/// program.
/// </summary>
public class LogService
{
    private readonly ConcurrentQueue<(DateTime Time, string Message)> Logs = new();
    private readonly ConcurrentQueue<(DateTime Time, Exception Exception)> Exceptions = new();
    private readonly object FileLock = new object();

    public static string LogPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log.txt");

    public int LogCount => Logs.Count;
    public int ExceptionCount => Exceptions.Count;

    public void AddLog(string message)
    {
        DateTime time = DateTime.Now;

        Logs.Enqueue((time, message));
        WriteToFile(time, message);
    }

    public void AddException(Exception exception)
    {
        DateTime time = DateTime.Now;

        Exceptions.Enqueue((time, exception));
        WriteToFile(time, exception.ToString());
    }

    public bool TryGetLog(out (DateTime Time, string Message) log) => Logs.TryDequeue(out log);

    public bool TryGetException(out (DateTime Time, Exception Exception) exception) => Exceptions.TryDequeue(out exception);

    private void WriteToFile(DateTime time, string text)
    {
        // A log that cannot be written (file locked, folder read-only) must not stop the game.
        try
        {
            lock (FileLock)
                File.AppendAllText(LogPath, $"[{time:yyyy-MM-dd HH:mm:ss}] {text}{Environment.NewLine}");
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
