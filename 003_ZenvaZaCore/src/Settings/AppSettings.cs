/*
 * Holds the user's preferences as settable properties with defaults, so a freshly constructed
 * instance is already a complete default configuration. Clone copies every property and gives the
 * copy its own Hotkeys dictionary, so editing one instance's hotkeys leaves the other's untouched.
 * GetHotkey reads an action's stored gesture text and falls back to that action's default gesture
 * when the entry is absent or does not parse.
 */
using ZenvaZa.Core.Hotkeys;

namespace ZenvaZa.Core.Settings;

/// <summary>
/// User preferences.
/// </summary>
public sealed class AppSettings
{
    public const int CurrentSchemaVersion = 1;
    public const int MaxRecentColorsLimit = 20;

    /// <summary>
    /// Zoom factors offered for the magnifier; the default of 8 is one of them.
    /// </summary>
    public static readonly int[] AllowedMagnifierZooms = { 2, 4, 8, 12, 16 };

    public int SchemaVersion { get; set; } = CurrentSchemaVersion;

    public bool AlwaysOnTop { get; set; } = true;

    public string Theme { get; set; } = "Dark";

    public bool StartHiddenOnLogin { get; set; } = true;

    public bool TrayHintShown { get; set; }

    public int? WindowX { get; set; }

    public int? WindowY { get; set; }

    public Dictionary<string, string> Hotkeys { get; set; } = CreateDefaultHotkeys();

    public int MaxRecentColors { get; set; } = 5;

    public bool PixelGridEnabled { get; set; } = true;

    public int DefaultMagnifierZoom { get; set; } = 8;

    public string? ScreenshotDirectory { get; set; }

    public static AppSettings CreateDefault() => new();

    /// <summary>
    /// Copies the shared defaults into a new dictionary, so an instance can change its hotkeys
    /// without altering HotkeyActions.Defaults.
    /// </summary>
    public static Dictionary<string, string> CreateDefaultHotkeys() =>
        new(HotkeyActions.Defaults);

    public AppSettings Clone() => new()
    {
        SchemaVersion = SchemaVersion,
        AlwaysOnTop = AlwaysOnTop,
        Theme = Theme,
        StartHiddenOnLogin = StartHiddenOnLogin,
        TrayHintShown = TrayHintShown,
        WindowX = WindowX,
        WindowY = WindowY,
        Hotkeys = new Dictionary<string, string>(Hotkeys),
        MaxRecentColors = MaxRecentColors,
        PixelGridEnabled = PixelGridEnabled,
        DefaultMagnifierZoom = DefaultMagnifierZoom,
        ScreenshotDirectory = ScreenshotDirectory
    };

    public HotkeyGesture GetHotkey(string actionId)
    {
        // A missing key and text that does not parse, such as a hand-edited entry, both lead to
        // the default gesture below.
        if (Hotkeys.TryGetValue(actionId, out string? text) && HotkeyGesture.TryParse(text, out HotkeyGesture gesture))
        {
            return gesture;
        }

        return HotkeyActions.DefaultGesture(actionId);
    }
}
