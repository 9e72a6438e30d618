using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Storage;

namespace ZenvaZa.Core.Colors;

/// <summary>
/// The recently picked colours, newest first, written to its JSON file after every change. The
/// length follows the user's MaxRecentColors setting, read at each change so a new limit applies
/// from the next pick on.
/// </summary>
public sealed class ColorHistoryService
{
    private readonly string _path;
    private readonly ISettingsService _settings;
    private List<SavedColor> _items = new();

    public ColorHistoryService(string path, ISettingsService settings)
    {
        _path = path;
        _settings = settings;
    }

    public event EventHandler? Changed;

    public IReadOnlyList<SavedColor> Items => _items;

    public void Load()
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Unparsable and repeated entries are dropped, as PaletteService does for palettes.
        _items = JsonFileStore.Load(_path, () => new List<SavedColor>()).Value
            .Where(c => c is not null && c.Normalize() && seen.Add(c.Hex))
            .Take(Limit)
            .ToList();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A colour already in the list moves to the front instead of appearing twice.
    /// </summary>
    public void Add(Rgb color)
    {
        var entry = SavedColor.From(color, DateTime.UtcNow);
        _items.RemoveAll(c => string.Equals(c.Hex, entry.Hex, StringComparison.OrdinalIgnoreCase));
        _items.Insert(0, entry);
        Save();
    }

    public void Remove(string hex)
    {
        if (_items.RemoveAll(c => string.Equals(c.Hex, hex, StringComparison.OrdinalIgnoreCase)) > 0)
        {
            Save();
        }
    }

    public void Clear()
    {
        _items.Clear();
        Save();
    }

    private int Limit => _settings.Current.MaxRecentColors;

    private void Save()
    {
        if (_items.Count > Limit)
        {
            _items.RemoveRange(Limit, _items.Count - Limit);
        }

        JsonFileStore.TrySave(_path, _items, out _);
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
