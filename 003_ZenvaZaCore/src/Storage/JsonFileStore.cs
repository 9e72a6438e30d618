/*
 * Loads and saves small JSON files. Load turns a missing, unreadable, oversized or unparsable file
 * into default values plus a status saying why, rather than throwing for those causes. Oversized
 * or unparsable files go through Recover, which renames the file to a timestamped corrupt backup
 * and trims older backups. Saving serializes with the shared options and passes the text to
 * SafeFile, which writes a temporary file and moves it over the target.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using ZenvaZa.Core.Logging;
using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.Storage;

/// <summary>The result of opening a JSON file, including what had to be done to get it.</summary>
public sealed record StoreLoad<T>(T Value, SettingsLoadStatus Status, string? BackupPath, string? Error);

/// <summary>
/// Persists this application's few small settings files.
/// </summary>
public static class JsonFileStore
{
    private const int MaxBackups = 3;
    /// <summary>
    /// 8 MiB cap; a larger file is treated as corrupt, so it is never read into memory.
    /// </summary>
    private const long MaxFileBytes = 8L * 1024 * 1024;

    /// <summary>
    /// Case-insensitive names, skipped comments and trailing commas let hand-edited files still
    /// load; output uses camelCase names and indentation.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    };

    public static StoreLoad<T> Load<T>(string path, Func<T> createDefault)
        where T : class
    {
        if (!File.Exists(path))
        {
            return new StoreLoad<T>(createDefault(), SettingsLoadStatus.CreatedDefaults, null, null);
        }

        string text;
        try
        {
            // Throwing JsonException here sends an oversized file down the same recovery path as
            // bad JSON, so it is moved aside.
            if (new FileInfo(path).Length > MaxFileBytes)
            {
                throw new JsonException("File is unexpectedly large.");
            }

            text = File.ReadAllText(path, Encoding.UTF8);
        }
        catch (JsonException ex)
        {
            return Recover(path, createDefault, ex);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Read failures leave the file in place and report ReadError, since only access failed
            // and the content may be fine.
            FileLog.Warn("Could not read " + path + ".", ex);
            return new StoreLoad<T>(createDefault(), SettingsLoadStatus.ReadError, null, ex.Message);
        }

        try
        {
            T? value = JsonSerializer.Deserialize<T>(text, Options);
            // Deserialize yields null for a file holding the literal null; that is treated as
            // corruption.
            if (value is null)
            {
                throw new JsonException("File contained 'null'.");
            }

            return new StoreLoad<T>(value, SettingsLoadStatus.Loaded, null, null);
        }
        catch (JsonException ex)
        {
            return Recover(path, createDefault, ex);
        }
    }

    public static bool TrySave<T>(string path, T value, out string? error)
    {
        try
        {
            string json = JsonSerializer.Serialize(value, Options);
            SafeFile.WriteAllTextAtomic(path, json);
            error = null;
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException
                                  or System.Security.SecurityException)
        {
            error = ex.Message;
            FileLog.Warn("Could not save " + path + ".", ex);
            return false;
        }
    }

    private static StoreLoad<T> Recover<T>(string path, Func<T> createDefault, Exception cause)
        where T : class
    {
        FileLog.Warn(path + " is corrupt; moving it aside.", cause);
        string? backup = null;
        try
        {
            string directory = Path.GetDirectoryName(Path.GetFullPath(path))!;
            string name = Path.GetFileNameWithoutExtension(path);
            // The name pattern name.corrupt-yyyyMMdd-HHmmss-fff.json sorts ordinally in time
            // order, which the cleanup below relies on.
            backup = Path.Combine(directory, name + ".corrupt-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".json");
            File.Move(path, backup);
            // Sorting newest first and skipping MaxBackups keeps the three newest backups,
            // including the one just made, and deletes the rest.
            foreach (string stale in Directory.GetFiles(directory, name + ".corrupt-*.json")
                         .OrderByDescending(f => f, StringComparer.Ordinal).Skip(MaxBackups))
            {
                File.Delete(stale);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // If the move or the cleanup fails, no backup path is reported, but defaults are still
            // returned.
            backup = null;
        }

        return new StoreLoad<T>(createDefault(), SettingsLoadStatus.RecoveredFromCorruption, backup, cause.Message);
    }
}
