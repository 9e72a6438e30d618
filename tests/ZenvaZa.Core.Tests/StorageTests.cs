/*
 * Tests cropping a ScreenSnapshot in screen coordinates, the messages SafeFile gives when it
 * refuses a path, and how JsonFileStore limits the backups it keeps of corrupt files.
 */
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Storage;

namespace ZenvaZa.Core.Tests;

public class StorageTests
{
    [Fact]
    public void A_snapshot_left_of_the_primary_monitor_crops_in_screen_coordinates()
    {
        // Six BGRA pixels, each with its index in the blue byte, stored row by row as a 3 × 2
        // image.
        var pixels = Enumerable.Range(0, 6).SelectMany(i => new byte[] { (byte)i, 0, 0, 0 }).ToArray();
        // The snapshot covers X -3 to 0 and Y -1 to 1, with the right and bottom edges exclusive.
        var snapshot = new ScreenSnapshot(new PixelRect(-3, -1, 3, 2), pixels);

        // The request is clipped to X -2..0 and Y 0..1, giving 2 × 1. Row Y 0 is the second row,
        // and columns X -2 and -1 hold pixels 4 and 5.
        Assert.True(snapshot.TryCrop(new PixelRect(-2, 0, 10, 10), out var crop));
        Assert.Equal(new PixelRect(-2, 0, 2, 1), crop!.Bounds);
        Assert.Equal(new byte[] { 4, 0, 0, 0, 5, 0, 0, 0 }, crop.Pixels.ToArray());
        // A rectangle starting at X 0 lies wholly to the right of the snapshot, so the crop fails.
        Assert.False(snapshot.TryCrop(new PixelRect(0, 0, 5, 5), out _));
    }

    [Fact]
    public void Validating_a_path_refuses_what_cannot_be_written()
    {
        using var dir = new TempDir();
        var json = new[] { ".json" };
        // The helper also asserts that a failed check returns an empty full path, and then returns
        // the message.
        string Refusal(string path, bool mustExist = false)
        {
            Assert.False(SafeFile.TryValidatePath(path, json, mustExist, out var full, out var error));
            Assert.Empty(full);
            return error;
        }

        Assert.Equal("No file was chosen.", Refusal(" "));
        // A relative path is refused rather than resolved.
        Assert.Equal("The path is not valid.", Refusal("relative.json"));
        Assert.Equal("Only .json files are supported.", Refusal(dir.File("a.txt")));
        Assert.Equal("The folder does not exist.", Refusal(Path.Combine(dir.Path, "missing", "a.json")));
        Assert.Equal("The file does not exist.", Refusal(dir.File("a.json"), mustExist: true));
        // The extension check ignores case.
        Assert.True(SafeFile.TryValidatePath(dir.File("a.JSON"), json, false, out _, out _));
    }

    [Fact]
    public void Corrupt_files_keep_only_the_three_newest_backups()
    {
        using var dir = new TempDir();
        var path = dir.File("palettes.json");
        for (var i = 0; i < 5; i++)
        {
            File.WriteAllText(path, "not json");
            // Each load of unreadable content writes a palettes.corrupt-*.json backup and returns
            // the factory's default.
            var load = JsonFileStore.Load(path, () => new List<string>());
            Assert.NotNull(load.BackupPath);
            Thread.Sleep(5);
        }

        Assert.Equal(3, Directory.GetFiles(dir.Path, "palettes.corrupt-*.json").Length);
        // The corrupt file no longer exists after the load, and the default is not written back.
        Assert.False(File.Exists(path));
    }
}
