namespace ZenvaZa.Core.Colors;

/// <summary>
/// A named list of colours, stored in palettes.json.
/// </summary>
public sealed class Palette
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }

    public DateTime ModifiedUtc { get; set; }

    public List<SavedColor> Colors { get; set; } = new();
}

/// <summary>
/// The whole of palettes.json. The list is nullable because a hand-edited file may drop it.
/// </summary>
public sealed class PaletteFile
{
    public List<Palette>? Palettes { get; set; }
}
