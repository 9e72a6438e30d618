using System.Text;

namespace ZenvaZa.Core.Logging;

/// <summary>
/// Appends timestamped lines to one file a day under AppPaths.LogsDirectory. Logging is never
/// allowed to fail the caller: every error here is swallowed.
/// </summary>
public static class FileLog
{
    private static readonly object Gate = new();

    public static void Warn(string message, Exception? exception = null) => Write("WARN", message, exception);

    public static void Error(string message, Exception? exception) => Write("ERROR", message, exception);

    private static void Write(string level, string message, Exception? exception)
    {
        try
        {
            var now = DateTime.Now;
            var line = $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{(exception is null ? string.Empty : Environment.NewLine + exception)}{Environment.NewLine}";
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.LogsDirectory);
                File.AppendAllText(Path.Combine(AppPaths.LogsDirectory, $"{now:yyyy-MM-dd}.log"), line, Encoding.UTF8);
            }
        }
        catch (Exception)
        {
            // A full disk or a locked file must not turn a warning into a crash.
        }
    }
}
