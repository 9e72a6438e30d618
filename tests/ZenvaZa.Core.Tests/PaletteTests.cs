/*
 * Tests palette management through the palettes view model and PaletteService on a temporary file:
 * naming rules, colour edits, deletion, export to JSON and CSS, import, and how the importer
 * cleans up names and colours.
 */
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.ViewModels;

namespace ZenvaZa.Core.Tests;

public class PaletteTests
{
    [Fact]
    public void Palettes_are_created_renamed_edited_deleted_and_reloaded_from_the_file()
    {
        using var dir = new TempDir();
        var service = new PaletteService(dir.File("palettes.json"));
        service.Load();
        var clipboard = new FakeClipboard();
        using var vm = new PalettesViewModel(service, clipboard);

        vm.NewPaletteName = "Blues";
        vm.CreateCommand.Execute(null);
        vm.NewPaletteName = "blues";
        vm.CreateCommand.Execute(null);
        // Names clash regardless of case, so the second palette gets " 2" but keeps its own
        // spelling.
        Assert.Equal(new[] { "Blues", "blues 2" }, vm.Items.Select(i => i.Name));

        vm.Items[1].Name = "BLUES";
        // A rename that clashes with another name is numbered the same way.
        Assert.Equal("BLUES 2", vm.Items[1].Name);

        var id = vm.Items[0].Id;
        Assert.Equal(AddColorResult.Added, service.AddColor(id, new Rgb(0x11, 0x22, 0x33)));
        Assert.Equal(AddColorResult.Added, service.AddColor(id, new Rgb(0xFF, 0x33, 0x66)));
        // Adding a colour that is already in the palette is reported rather than duplicated.
        Assert.Equal(AddColorResult.AlreadyPresent, service.AddColor(id, new Rgb(0xFF, 0x33, 0x66)));
        vm.Items[0].Colors[0].CopyCommand.Execute(null);
        Assert.Equal("#112233", clipboard.Text);
        vm.Items[0].Colors[0].RemoveCommand.Execute(null);
        // Removing #112233 leaves one colour, and the count text uses the singular.
        Assert.Equal("1 color", vm.Items[0].CountText);

        vm.Items[1].DeleteCommand.Execute(null);
        Assert.Equal("Deleted \"BLUES 2\"", vm.StatusMessage);

        var reloaded = new PaletteService(dir.File("palettes.json"));
        reloaded.Load();
        var palette = Assert.Single(reloaded.Palettes);
        Assert.Equal("Blues", palette.Name);
        Assert.Equal("#FF3366", Assert.Single(palette.Colors).Hex);
        // For #FF3366, max 1 and min 0.2 give lightness 60% and saturation 0.8 / 0.8 = 100%. The
        // hue is 60 × (0.2 − 0.4) / 0.8 = −15, which wraps to 345.
        Assert.Equal("345, 100%, 60%", palette.Colors[0].HslText);
    }

    [Fact]
    public void Export_as_json_and_css_then_import_back()
    {
        using var dir = new TempDir();
        var service = new PaletteService(dir.File("palettes.json"));
        using var vm = new PalettesViewModel(service, new FakeClipboard());
        var created = service.Create("My Blues")!;
        service.AddColor(created.Id, new Rgb(0, 0x66, 0xCC));
        service.AddColor(created.Id, new Rgb(0x99, 0xCC, 0xFF));

        string? suggested = null;
        vm.ChooseSaveFile = (name, _) => dir.File(suggested = name);
        vm.Items[0].ExportJsonCommand.Execute(null);
        // The suggested file name is the slugged palette name plus the format's extension.
        Assert.Equal("my-blues.json", suggested);
        vm.Items[0].ExportCssCommand.Execute(null);
        var css = File.ReadAllText(dir.File("my-blues.css"));
        Assert.Contains(":root {", css);
        // Each CSS variable is named from the slug and the colour's 1-based position.
        Assert.Contains("--my-blues-2: #99CCFF;", css);

        vm.ChooseOpenFile = () => dir.File("my-blues.json");
        vm.ImportCommand.Execute(null);
        Assert.False(vm.StatusIsError);
        // The imported palette's name clashes with the existing one, so it arrives as "My Blues
        // 2".
        Assert.Equal(new[] { "My Blues", "My Blues 2" }, vm.Items.Select(i => i.Name));
        Assert.Equal(new[] { "#0066CC", "#99CCFF" }, vm.Items[1].Colors.Select(c => c.Hex));

        File.WriteAllText(dir.File("other.json"), "{\"colors\": [\"not a colour\"]}");
        vm.ChooseOpenFile = () => dir.File("other.json");
        vm.ImportCommand.Execute(null);
        Assert.True(vm.StatusIsError);
        Assert.Equal("Import failed: the file holds no valid colors.", vm.StatusMessage);

        File.WriteAllText(dir.File("broken.json"), "{ not json");
        vm.ChooseOpenFile = () => dir.File("broken.json");
        vm.ImportCommand.Execute(null);
        Assert.Equal("Import failed: the file is not valid JSON.", vm.StatusMessage);
    }

    [Fact]
    public void Import_normalises_colours_and_names()
    {
        // The name is trimmed and its control character dropped. Both hex spellings become a
        // single #AABBCC, while "zz" and 42 are skipped.
        Assert.True(PaletteExporter.TryImport("{\"name\":\" Sea\\u0007 \",\"colors\":[\"#aabbcc\",\"AABBCC\",\"zz\",42]}", out var palette, out _));
        Assert.Equal("Sea", palette!.Name);
        Assert.Equal("#AABBCC", Assert.Single(palette.Colors).Hex);
        Assert.Equal(new string('x', 40), PaletteExporter.Sanitize(new string('x', 50)));
        Assert.Equal("palette", PaletteExporter.Slug("  ***  "));
    }
}
