/*
 * Defines two records: one tells whether a startup change succeeded and carries an optional error,
 * and one is a diagnostics snapshot that formats itself as plain text.
 */
namespace ZenvaZa.Core.Shell;

public sealed record StartupChangeResult(bool Success, string? Error = null)
{
    /// <summary>
    /// Shared success value, so callers need not build a new result for each success.
    /// </summary>
    public static StartupChangeResult Ok { get; } = new(true);
}

public sealed record DiagnosticsSnapshot(
    string AppVersion,
    string RuntimeDescription,
    string OsDescription,
    string ProcessArchitecture,
    string SettingsPath,
    string SettingsStatus,
    IReadOnlyList<string> Monitors,
    IReadOnlyList<string> Shortcuts)
{
    /// <summary>
    /// Builds five header lines, then one indented line per monitor and per shortcut, joined with
    /// the platform newline; with no monitors the count line reads "Monitors (0):" and no monitor
    /// lines follow it.
    /// </summary>
    public string ToText()
    {
        var lines = new List<string>
        {
            "ZenvaZa " + AppVersion,
            $"Runtime: {RuntimeDescription} ({ProcessArchitecture})",
            "OS: " + OsDescription,
            $"Settings: {SettingsPath} [{SettingsStatus}]",
            $"Monitors ({Monitors.Count}):",
        };
        foreach (string monitor in Monitors)
        {
            lines.Add("  " + monitor);
        }

        lines.Add("Shortcuts:");
        foreach (string shortcut in Shortcuts)
        {
            lines.Add("  " + shortcut);
        }

        return string.Join(Environment.NewLine, lines);
    }
}
