/*
 * Runs ScreenshotViewModel against a temporary folder. The settings choose the output directory,
 * an injected clock fixes the file name, and SetCapture hands over raw BGRA pixels. The saved
 * bytes are then parsed by hand as a PNG to check the header, the size and the decompressed
 * scanlines. The second test checks that Save As refuses a path that does not end in .png.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.ViewModels;

namespace ZenvaZa.Core.Tests;

public class ScreenshotTests
{
    [Fact]
    public async Task Save_writes_a_png_of_the_pixels_and_never_overwrites()
    {
        using var dir = new TempDir();
        var settings = new SettingsService(dir.File("settings.json"));
        settings.Update(s => s.ScreenshotDirectory = dir.File("shots"));
        // The fixed clock gives both saves the same timestamped name, so the second save has to
        // add " (2)" rather than overwrite.
        var vm = new ScreenshotViewModel(settings, new FakeClipboard(), () => { }, () => new DateTime(2026, 12, 13, 14, 35, 22));
        // Two BGRA pixels with alpha 0, as GDI leaves it: red and blue.
        vm.SetCapture(new byte[] { 0, 0, 255, 0, 255, 0, 0, 0 }, 2, 1);

        await vm.SaveAsync();
        await vm.SaveAsync();

        // Sorting fixes the order, so files[1] is the file without a suffix, written by the first
        // save.
        var files = Directory.GetFiles(dir.File("shots")).Select(Path.GetFileName).Order().ToArray();
        Assert.Equal(new[] { "Screenshot 2026-12-13 143522 (2).png", "Screenshot 2026-12-13 143522.png" }, files);
        Assert.False(vm.StatusIsError);

        var png = File.ReadAllBytes(Path.Combine(dir.File("shots"), files[1]));
        // The eight-byte PNG signature.
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
        Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
        // IHDR data starts at offset 16 (8 signature + 4 length + 4 type) and holds the width,
        // then the height, both big-endian.
        Assert.Equal(2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
        Assert.Equal(1, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        // Bit depth 8 and colour type 2 (RGB truecolour), so the alpha channel is not written.
        Assert.Equal(new byte[] { 8, 2 }, png[24..26]);

        // The IHDR data is 13 bytes plus a 4-byte CRC, so the next chunk's length is at offset 33
        // and its data at 41.
        var idatLength = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(33));
        Assert.Equal("IDAT", System.Text.Encoding.ASCII.GetString(png, 37, 4));
        using var inflate = new ZLibStream(new MemoryStream(png, 41, idatLength), CompressionMode.Decompress);
        var rows = new MemoryStream();
        inflate.CopyTo(rows);
        // One scanline is filter byte 0 followed by RGB for each pixel. BGRA (0,0,255) becomes red
        // 255,0,0 and (255,0,0) becomes blue 0,0,255.
        Assert.Equal(new byte[] { 0, 255, 0, 0, 0, 0, 255 }, rows.ToArray());
    }

    [Fact]
    public async Task Save_as_refuses_another_extension()
    {
        using var dir = new TempDir();
        var vm = new ScreenshotViewModel(new SettingsService(dir.File("settings.json")), new FakeClipboard(), () => { });
        vm.SetCapture(new byte[4], 1, 1);
        // The save dialog is injected as a delegate; here it returns a .jpg path.
        vm.ChooseSavePath = _ => dir.File("shot.jpg");

        await vm.SaveAsAsync();

        Assert.True(vm.StatusIsError);
        Assert.Equal("Only .png files are supported.", vm.StatusMessage);
    }
}
