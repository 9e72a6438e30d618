/*
 * Builds the per-user data folder under local application data and the fixed paths inside it for
 * settings, recent colors, palettes and logs.
 */
using System;
using System.IO;

namespace ZenvaZa.Core;

public static class AppPaths
{
    public const string AppFolderName = "ZenvaZa";

    /// <summary>
    /// DoNotVerify returns the path without checking that the folder exists, and nothing here
    /// creates it, so whatever writes these files has to create the folder first.
    /// </summary>
    public static string DataDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        AppFolderName);

    public static string SettingsFile => Path.Combine(DataDirectory, "settings.json");

    public static string ColorHistoryFile => Path.Combine(DataDirectory, "recent-colors.json");

    public static string PalettesFile => Path.Combine(DataDirectory, "palettes.json");

    public static string LogsDirectory => Path.Combine(DataDirectory, "logs");
}
