/*
 * Tests the colour-picking flow with a fake clipboard and real settings, history and palette
 * services that write to a temporary folder. It covers a single pick, the history's order and
 * limit, and the main window's recent-colours rail.
 */
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.ViewModels;

namespace ZenvaZa.Core.Tests;

public class ColorPickTests
{
    [Fact]
    public void A_pick_is_recorded_copied_and_added_to_palettes()
    {
        using var dir = new TempDir();
        var settings = new SettingsService(dir.File("settings.json"));
        var history = new ColorHistoryService(dir.File("recent.json"), settings);
        var palettes = new PaletteService(dir.File("palettes.json"));
        var existing = palettes.Create("Warm")!;
        var clipboard = new FakeClipboard();
        using var vm = new ColorPickerViewModel(clipboard, history, palettes, () => { });

        // One pick should copy the hex, record the colour in history and fill the RGB text.
        vm.OnColorPicked(new Rgb(255, 51, 102));

        Assert.Equal("#FF3366", clipboard.Text);
        Assert.Equal("#FF3366", Assert.Single(history.Items).Hex);
        Assert.Equal("255, 51, 102", vm.RgbText);

        vm.AddToPaletteCommand.Execute(existing.Id);
        Assert.Equal("Added #FF3366 to \"Warm\"", vm.StatusMessage);
        Assert.Equal("Warm  ✓", vm.PaletteChips[0].Label);

        // The command creates a new palette, named "Palette 1" here, and adds the picked colour to
        // it; afterwards each palette holds just that one colour.
        vm.NewPaletteCommand.Execute(null);
        Assert.Equal("Added #FF3366 to \"Palette 1\"", vm.StatusMessage);
        Assert.All(palettes.Palettes, p => Assert.Equal("#FF3366", Assert.Single(p.Colors).Hex));
    }

    [Fact]
    public void History_moves_repeats_to_the_front_and_keeps_the_configured_number()
    {
        using var dir = new TempDir();
        var settings = new SettingsService(dir.File("settings.json"));
        settings.Update(s => s.MaxRecentColors = 2);
        var history = new ColorHistoryService(dir.File("recent.json"), settings);
        history.Add(new Rgb(1, 1, 1));
        history.Add(new Rgb(2, 2, 2));
        // Trace with a limit of 2: [1], then [2,1]. The repeat moves 1 to the front, giving [1,2].
        // Adding 3 gives [3,1,2], which is cut to [3,1].
        history.Add(new Rgb(1, 1, 1));
        history.Add(new Rgb(3, 3, 3));

        // A fresh service reading recent.json shows that the order and the limit were written to
        // the file.
        var reloaded = new ColorHistoryService(dir.File("recent.json"), settings);
        reloaded.Load();
        Assert.Equal(new[] { "#030303", "#010101" }, reloaded.Items.Select(c => c.Hex));
    }

    [Fact]
    public void The_recent_colours_rail_copies_removes_clears_and_pins()
    {
        using var dir = new TempDir();
        var settings = new SettingsService(dir.File("settings.json"));
        var history = new ColorHistoryService(dir.File("recent.json"), settings);
        var clipboard = new FakeClipboard();
        using var vm = new MainViewModel(settings, new FakeShell(), new FakeHotkeys(), history, clipboard);
        history.Add(new Rgb(0xAA, 0, 0));
        history.Add(new Rgb(0, 0xBB, 0));

        // The newest colour comes first, so index 1 is #AA0000, the first colour added.
        vm.RecentColors[1].CopyCommand.Execute(null);
        Assert.Equal("#AA0000", clipboard.Text);
        Assert.Equal("Copied #AA0000", vm.StatusMessage);

        vm.RecentColors[0].RemoveCommand.Execute(null);
        Assert.Equal("#AA0000", Assert.Single(vm.RecentColors).Hex);
        vm.ClearRecentColorsCommand.Execute(null);
        Assert.False(vm.HasRecentColors);

        // Toggling from the starting state leaves the window unpinned and writes that state to
        // settings.json.
        vm.TogglePinCommand.Execute(null);
        Assert.Contains("\"alwaysOnTop\": false", File.ReadAllText(dir.File("settings.json")));
        Assert.False(vm.IsPinned);
    }
}
