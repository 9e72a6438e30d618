/*
 * Reports a settings load: its status, any backup path, error text and adjustments made.
 */
namespace ZenvaZa.Core.Settings;

public sealed record SettingsLoadResult(SettingsLoadStatus Status, string? BackupPath,
    string? ErrorMessage, IReadOnlyList<string> Adjustments);
