using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Storage;

namespace ZenvaZa.Core.Screenshots;

/// <summary>
/// Where screenshots go and under which names. Saving never overwrites an earlier screenshot;
/// failures come back as sentences for the user.
/// </summary>
public static class ScreenshotFiles
{
    public static string ResolveDirectory(AppSettings settings) =>
        string.IsNullOrWhiteSpace(settings.ScreenshotDirectory)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify), AppPaths.AppFolderName)
            : settings.ScreenshotDirectory;

    /// <summary>For example "Screenshot 2026-12-13 143522.png".</summary>
    public static string FileName(DateTime stamp) => $"Screenshot {stamp:yyyy-MM-dd HHmmss}.png";

    /// <summary>
    /// Saves under FileName(stamp) in folder, adding " (2)", " (3)"... when that name is taken.
    /// </summary>
    public static bool TrySave(byte[] png, string folder, DateTime stamp, out string? path, out string? error)
    {
        path = null;
        error = null;
        try
        {
            Directory.CreateDirectory(folder);
            var baseName = Path.GetFileNameWithoutExtension(FileName(stamp));
            for (var n = 1; n < 1000; n++)
            {
                var candidate = Path.Combine(folder, n == 1 ? baseName + ".png" : $"{baseName} ({n}).png");
                if (File.Exists(candidate))
                {
                    continue;
                }

                try
                {
                    SafeFile.WriteAllBytesAtomic(candidate, png, overwrite: false);
                    path = candidate;
                    return true;
                }
                catch (IOException) when (File.Exists(candidate))
                {
                    // Another save took this name in the meantime; try the next one.
                }
            }

            error = "There are too many screenshots with this name in " + folder + ".";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            error = "The screenshot could not be saved to " + folder + ": " + exception.Message;
        }

        return false;
    }

    /// <summary>
    /// Saves to the path the user chose; the save dialog has already asked about overwriting.
    /// </summary>
    public static bool TrySaveAs(byte[] png, string chosenPath, out string? path, out string? error)
    {
        path = null;
        if (!SafeFile.TryValidatePath(chosenPath, new[] { ".png" }, mustExist: false, out var fullPath, out var invalid))
        {
            error = invalid;
            return false;
        }

        try
        {
            SafeFile.WriteAllBytesAtomic(fullPath, png);
            path = fullPath;
            error = null;
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            error = "The screenshot could not be saved: " + exception.Message;
            return false;
        }
    }
}
