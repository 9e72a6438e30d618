/*
 * Drives SettingsViewModel through fakes for hotkeys, startup registration, diagnostics and the
 * clipboard, while SettingsService writes to a temporary file. A second SettingsService reads that
 * file back to show that property setters and commands save at once. The second test checks that a
 * refused startup change keeps the earlier value and shows the refusal text as an error.
 */
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;
using ZenvaZa.Core.ViewModels;

namespace ZenvaZa.Core.Tests;

public class SettingsViewModelTests
{
    /// <summary>
    /// Records the requested state and succeeds, unless Refusal is set. In that case it returns a
    /// failed result carrying that message and leaves IsEnabled unchanged.
    /// </summary>
    private sealed class FakeStartup : IStartupService
    {
        public string? Refusal { get; set; }
        public bool IsEnabled { get; private set; }
        /// <summary>
        /// The empty accessors mean StateChanged is never raised.
        /// </summary>
        public event EventHandler? StateChanged { add { } remove { } }

        public StartupChangeResult SetEnabled(bool enabled)
        {
            if (Refusal is not null) return new StartupChangeResult(false, Refusal);
            IsEnabled = enabled;
            return StartupChangeResult.Ok;
        }
    }

    private sealed class FakeDiagnostics : IDiagnosticsProvider
    {
        /// <summary>
        /// A fixed snapshot lets the copied text be compared with the snapshot's own ToText.
        /// </summary>
        public DiagnosticsSnapshot Capture() => new("1.2.3", ".NET", "Windows", "X64", "settings.json", "Loaded",
            new[] { "1920 × 1080 at 0, 0" }, new[] { "Color Picker: Ctrl+Alt+C" });
    }

    [Fact]
    public void Changes_reach_the_file_and_reset_brings_the_defaults_back()
    {
        using var dir = new TempDir();
        var settings = new SettingsService(dir.File("settings.json"));
        var clipboard = new FakeClipboard();
        using var vm = new SettingsViewModel(settings, new FakeHotkeys(), new FakeStartup(), new FakeDiagnostics(), clipboard);
        // The folder picker is injected as a delegate that returns a fixed path.
        vm.ChooseFolder = () => dir.File("shots");

        // 50 is above the limit, so the file holds the clamped limit.
        vm.MaxRecentColors = 50;
        vm.StartHiddenOnLogin = false;
        vm.ChooseScreenshotFolderCommand.Execute(null);
        var saved = new SettingsService(dir.File("settings.json"));
        saved.Load();
        Assert.Equal((AppSettings.MaxRecentColorsLimit, false, dir.File("shots")),
            (saved.Current.MaxRecentColors, saved.Current.StartHiddenOnLogin, saved.Current.ScreenshotDirectory));
        Assert.Equal(dir.File("shots"), vm.ScreenshotFolder);
        // Shortcut rows show each action's gesture as formatted text.
        Assert.Equal("Ctrl+Alt+C", vm.Shortcuts.Single(r => r.ActionId == "color-picker").Shortcut);

        vm.ResetCommand.Execute(null);
        saved.Load();
        // Reset restores a count of 5, start hidden set to true, and no screenshot folder.
        Assert.Equal((5, true, (string?)null), (saved.Current.MaxRecentColors, saved.Current.StartHiddenOnLogin, saved.Current.ScreenshotDirectory));

        vm.CopyDiagnosticsCommand.Execute(null);
        Assert.Equal(new FakeDiagnostics().Capture().ToText(), clipboard.Text);
        // ToText writes a header with the monitor count, taken from the one-entry list.
        Assert.Contains("Monitors (1):", clipboard.Text);
    }

    [Fact]
    public void A_refused_startup_change_shows_its_error()
    {
        using var dir = new TempDir();
        var startup = new FakeStartup();
        using var vm = new SettingsViewModel(new SettingsService(dir.File("settings.json")), new FakeHotkeys(), startup, new FakeDiagnostics(), new FakeClipboard());

        // The setter passes the request to the startup service's SetEnabled.
        vm.StartWithWindows = true;
        Assert.True(startup.IsEnabled);

        startup.Refusal = "Access to the registry key was denied.";
        vm.StartWithWindows = false;
        // After the refusal, the property stays at its earlier true value instead of taking the
        // requested false.
        Assert.True(vm.StartWithWindows);
        Assert.True(vm.StatusIsError);
        Assert.Equal("Access to the registry key was denied.", vm.StatusMessage);
    }
}
