/*
 * Covers HotkeyGesture parsing and formatting, and the fallback to an action's default gesture
 * when the stored text does not parse. It then tests SettingsService loading in three cases. A
 * missing file creates defaults, and a corrupt file is kept as a backup. Values out of range are
 * corrected, and each correction is recorded in Adjustments. The last test checks that Update and
 * Reset persist to disk and that a failed save is reported.
 */
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.Tests;

public class SettingsTests
{
    [Fact]
    public void Shortcuts_parse_and_format_and_fall_back_to_their_defaults()
    {
        // Parsing ignores case and surrounding spaces. F12 maps to the Windows virtual-key code
        // 0x7B, and ToString gives the canonical spelling.
        Assert.True(HotkeyGesture.TryParse(" ctrl + shift + f12 ", out var gesture));
        Assert.Equal(new HotkeyGesture(HotkeyModifiers.Control | HotkeyModifiers.Shift, 0x7B), gesture);
        Assert.Equal("Ctrl+Shift+F12", gesture.ToString());

        // Refused inputs: a key with no modifier, a modifier with no key, F25, two keys, Tab, and
        // an empty string.
        Assert.All(new[] { "C", "Ctrl+", "Ctrl+F25", "Ctrl+C+D", "Ctrl+Tab", "" },
            text => Assert.False(HotkeyGesture.TryParse(text, out _)));

        var settings = AppSettings.CreateDefault();
        // The unreadable text stays in the dictionary; GetHotkey falls back to the default only
        // when it is read.
        settings.Hotkeys["ruler"] = "Ctrl+Nope";
        Assert.Equal(HotkeyActions.DefaultGesture("ruler"), settings.GetHotkey("ruler"));
        Assert.Equal("Ctrl+Alt+R", settings.GetHotkey("ruler").ToString());
        // An unknown action id yields an invalid gesture rather than an exception.
        Assert.False(HotkeyActions.DefaultGesture("unknown").IsValid);
    }

    [Fact]
    public void Loading_a_missing_a_corrupt_and_an_out_of_range_file()
    {
        using var dir = new TempDir();
        var path = dir.File("settings.json");
        var service = new SettingsService(path);
        Assert.Equal(SettingsLoadStatus.CreatedDefaults, service.Load().Status);

        File.WriteAllText(path, "{ broken");
        var corrupt = service.Load();
        Assert.Equal(SettingsLoadStatus.RecoveredFromCorruption, corrupt.Status);
        // The corrupt content is kept in a backup file at the returned path.
        Assert.True(File.Exists(corrupt.BackupPath));

        // 99 is above the limit, and zoom 5 is not accepted and becomes 8. The ocr shortcut is
        // valid, the ruler shortcut is unreadable, and the other actions are missing.
        File.WriteAllText(path, "{\"maxRecentColors\": 99, \"defaultMagnifierZoom\": 5, \"hotkeys\": {\"ocr\": \"Ctrl+Alt+P\", \"ruler\": \"???\"}}");
        var loaded = service.Load();
        Assert.Equal(SettingsLoadStatus.Loaded, loaded.Status);
        // The range fixes, the unreadable ruler shortcut and the four missing ones.
        Assert.Equal(7, loaded.Adjustments.Count);
        // A count above the range is clamped to the limit rather than reset to its default.
        Assert.Equal(AppSettings.MaxRecentColorsLimit, service.Current.MaxRecentColors);
        Assert.Equal(8, service.Current.DefaultMagnifierZoom);
        Assert.Equal("Ctrl+Alt+P", service.Current.GetHotkey("ocr").ToString());
        // Unlike the read-time fallback above, loading replaces the unreadable text in the stored
        // dictionary itself.
        Assert.Equal("Ctrl+Alt+R", service.Current.Hotkeys["ruler"]);
    }

    [Fact]
    public void Update_and_reset_reach_the_file()
    {
        using var dir = new TempDir();
        var service = new SettingsService(dir.File("settings.json"));
        var raised = 0;
        // Counts SettingsChanged events; Update and Reset raise one each, giving 2.
        service.SettingsChanged += (_, _) => raised++;

        Assert.True(service.Update(s => s.MaxRecentColors = 12));
        // A second service reading the same path shows the change reached the disk.
        var reloaded = new SettingsService(dir.File("settings.json"));
        reloaded.Load();
        Assert.Equal(12, reloaded.Current.MaxRecentColors);

        Assert.True(service.Reset());
        reloaded.Load();
        // 5 is the default MaxRecentColors, restored by Reset.
        Assert.Equal(5, reloaded.Current.MaxRecentColors);
        Assert.Equal(2, raised);

        // A folder where the file should be makes the save fail; the change still applies.
        var blocked = new SettingsService(dir.Path);
        // Update returns false and LastSaveError records the failure.
        Assert.False(blocked.Update(s => s.MaxRecentColors = 3));
        Assert.NotNull(blocked.LastSaveError);
        Assert.Equal(3, blocked.Current.MaxRecentColors);
    }
}
