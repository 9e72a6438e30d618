/*
 * Tests how the magnifier builds a frame at a screen edge, and checks the zoom steps, including
 * that a chosen zoom is saved to settings.
 */
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Magnifier;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.ViewModels;

namespace ZenvaZa.Core.Tests;

public class MagnifierTests
{
    /// <summary>A 4×4 screen left of the primary monitor; each pixel's blue byte is its index.</summary>
    private static readonly ScreenSnapshot Screen = new(new PixelRect(-4, 0, 4, 4),
        Enumerable.Range(0, 16).SelectMany(i => new byte[] { (byte)(i + 1), 0, 0, 0 }).ToArray());

    [Fact]
    public void Compose_at_the_screen_edge_leaves_the_missing_part_black()
    {
        var frame = MagnifierFrame.Compose(Screen.Bounds, new PixelPoint(-1, 0), 3,
            region => Screen.TryCrop(region, out var crop) ? crop! : throw new ScreenCaptureException("outside"));

        // Row 0 of the frame lies above the screen; column 2 lies right of it.
        var blue = Enumerable.Range(0, 9).Select(i => frame.Bgra[i * 4]).ToArray();
        // Centred on (-1, 0), the 3×3 frame spans x -2 to 0 and y -1 to 1. Row y 0 reads screen
        // indices 2 and 3, giving 3 and 4. Row y 1 reads indices 6 and 7, giving 7 and 8. Column x
        // 0 lies off the screen.
        Assert.Equal(new byte[] { 0, 0, 0, 3, 4, 0, 7, 8, 0 }, blue);
        Assert.Equal(4, frame.CenterColor.B);
        Assert.Throws<ScreenCaptureException>(() => MagnifierFrame.Compose(Screen.Bounds, new PixelPoint(10, 10), 3, _ => Screen));
    }

    [Fact]
    public void Zoom_steps_stay_within_the_allowed_values_and_are_saved()
    {
        using var dir = new TempDir();
        var settings = new SettingsService(dir.File("settings.json"));
        var vm = new MagnifierViewModel(settings, new FakeClipboard());

        vm.ZoomInCommand.Execute(null);
        vm.ZoomInCommand.Execute(null);
        vm.ZoomInCommand.Execute(null);
        // Three steps up from the starting zoom land on 16. There the sample is 19 pixels wide, an
        // odd count, and 19 × 16 = 304 meets the 300 minimum checked below.
        Assert.Equal(16, vm.Zoom);
        Assert.Equal(19, vm.SampleSize);
        Assert.True(vm.ZoomOptions.Single(o => o.IsSelected).Value == 16);

        var reloaded = new SettingsService(dir.File("settings.json"));
        reloaded.Load();
        Assert.Equal(16, reloaded.Current.DefaultMagnifierZoom);
        Assert.Equal(2, MagnifierGeometry.Step(2, -1));
        Assert.All(AppSettings.AllowedMagnifierZooms, z => Assert.True(MagnifierGeometry.SampleSize(z) % 2 == 1 && MagnifierGeometry.SampleSize(z) * z >= 300));
    }
}
