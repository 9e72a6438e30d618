/*
 * Keeps the palettes in memory and writes the whole list to one JSON file through JsonFileStore
 * after each change. Every access to the list takes one lock, and callers only ever receive
 * copies, so outside code cannot alter stored palettes. Load replaces the initially empty list
 * with the normalized file contents. Normalizing makes ids unique, reparses and deduplicates
 * colors, and sanitizes names and makes them unique. Mutating methods save inside the lock, record
 * the save error in LastSaveError, and then raise Changed after releasing the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Storage;

namespace ZenvaZa.Core.Colors;

public sealed class PaletteService
{
    public const int MaxPalettes = 100;
    private readonly string _path;
    /// <summary>
    /// This is an injectable clock for the creation and modification stamps. It defaults to
    /// DateTime.UtcNow.
    /// </summary>
    private readonly Func<DateTime> _utcNow;
    private readonly object _gate = new();
    private List<Palette> _palettes = new();
    /// <summary>
    /// This keeps its initial value until Load replaces it with the store's status.
    /// </summary>
    public SettingsLoadStatus LoadStatus { get; private set; } = SettingsLoadStatus.CreatedDefaults;

    public PaletteService(string path, Func<DateTime>? utcNow = null)
    {
        _path = path;
        _utcNow = utcNow ?? (() => DateTime.UtcNow);
    }

    public event EventHandler? Changed;
    public string? LastSaveError { get; private set; }

    public IReadOnlyList<Palette> Palettes { get { lock (_gate) return _palettes.Select(Copy).ToList(); } }
    public Palette? Find(string id) { lock (_gate) { var p = _palettes.FirstOrDefault(x => x.Id == id); return p is null ? null : Copy(p); } }

    public void Load()
    {
        var result = JsonFileStore.Load(_path, () => new PaletteFile());
        // Status and list are swapped together under the lock, and a null palette list from the
        // file counts as empty.
        lock (_gate) { LoadStatus = result.Status; _palettes = Normalize(result.Value.Palettes ?? new()); }
        Raise();
    }

    public Palette? Create(string? name)
    {
        Palette? created;
        lock (_gate)
        {
            // At the 100-palette cap it returns null, with no save and no event.
            if (_palettes.Count >= MaxPalettes) return null;
            var now = _utcNow();
            // An empty sanitized name gets a numbered default. For example, the first unnamed
            // palette becomes "Palette 1", and the next becomes "Palette 2".
            created = new Palette { Name = UniqueName(PaletteExporter.Sanitize(name), null), CreatedUtc = now, ModifiedUtc = now };
            _palettes.Add(created);
            Save();
            created = Copy(created);
        }
        Raise();
        return created;
    }

    public Palette? Add(Palette imported)
    {
        Palette? added;
        lock (_gate)
        {
            if (_palettes.Count >= MaxPalettes) return null;
            // A copy is stored, with a fresh id, so a reference the caller keeps never changes
            // stored state without going through this service.
            imported = Copy(imported);
            imported.Id = Guid.NewGuid().ToString("N");
            imported.Name = UniqueName(PaletteExporter.Sanitize(imported.Name), null);
            _palettes.Add(imported);
            Save();
            added = Copy(imported);
        }
        Raise();
        return added;
    }

    public bool Rename(string id, string newName)
    {
        var name = PaletteExporter.Sanitize(newName);
        if (name.Length == 0) return false;
        lock (_gate)
        {
            var palette = _palettes.FirstOrDefault(x => x.Id == id);
            if (palette is null) return false;
            // An identical name returns true without saving or raising Changed. A case-only change
            // goes on, and UniqueName ignores this palette's own id, so "red" can become "Red".
            if (string.Equals(palette.Name, name, StringComparison.Ordinal)) return true;
            palette.Name = UniqueName(name, palette.Id);
            palette.ModifiedUtc = _utcNow();
            Save();
        }
        Raise();
        return true;
    }

    public bool Delete(string id)
    {
        lock (_gate)
        {
            if (_palettes.RemoveAll(p => p.Id == id) == 0) return false;
            Save();
        }
        Raise();
        return true;
    }

    public AddColorResult AddColor(string id, Rgb color)
    {
        lock (_gate)
        {
            var palette = _palettes.FirstOrDefault(x => x.Id == id);
            if (palette is null) return AddColorResult.NotFound;
            var hex = ColorFormats.ToHex(color);
            // The duplicate check runs before the size check, so a color already present in a full
            // palette reports AlreadyPresent rather than LimitReached.
            if (palette.Colors.Any(c => string.Equals(c.Hex, hex, StringComparison.OrdinalIgnoreCase))) return AddColorResult.AlreadyPresent;
            if (palette.Colors.Count >= PaletteExporter.MaxColors) return AddColorResult.LimitReached;
            var now = _utcNow();
            palette.Colors.Add(SavedColor.From(color, now));
            palette.ModifiedUtc = now;
            Save();
        }
        Raise();
        return AddColorResult.Added;
    }

    public bool RemoveColor(string id, string hex)
    {
        lock (_gate)
        {
            var palette = _palettes.FirstOrDefault(x => x.Id == id);
            // It returns false for an unknown palette or when no color matches the hex, compared
            // case-insensitively.
            if (palette is null || palette.Colors.RemoveAll(c => string.Equals(c.Hex, hex, StringComparison.OrdinalIgnoreCase)) == 0) return false;
            palette.ModifiedUtc = _utcNow();
            Save();
        }
        Raise();
        return true;
    }

    /// <summary>
    /// Tries the wanted name, then appends " 2", " 3" and so on until no other palette has that
    /// name, ignoring case. ignoreId excludes the palette being renamed. Example: with "Sky" taken,
    /// the result is "Sky 2". After 9999 tries it returns the base name unchanged.
    /// </summary>
    private string UniqueName(string wanted, string? ignoreId)
    {
        var baseName = wanted.Length == 0 ? "Palette" : wanted;
        for (var n = 1; n < 10000; n++)
        {
            var candidate = n == 1 && wanted.Length > 0 ? baseName : $"{Truncate(baseName, n)} {n}";
            if (!_palettes.Any(p => p.Id != ignoreId && string.Equals(p.Name, candidate, StringComparison.OrdinalIgnoreCase))) return candidate;
        }
        return baseName;
    }

    /// <summary>
    /// Shortens s so that s, a space and n fit within MaxNameLength, trimming trailing spaces left
    /// by the cut. Example: n = 12 keeps at most MaxNameLength − 3 characters.
    /// </summary>
    internal static string Truncate(string s, int n) => s.Length + 1 + n.ToString().Length <= PaletteExporter.MaxNameLength ? s : s.Substring(0, PaletteExporter.MaxNameLength - 1 - n.ToString().Length).TrimEnd();

    private List<Palette> Normalize(List<Palette> loaded)
    {
        var sanitized = new List<Palette>();
        var seenIds = new HashSet<string>(StringComparer.Ordinal);
        // Null entries are skipped, and only the first 100 palettes are kept.
        foreach (var palette in loaded.Where(p => p is not null).Take(MaxPalettes))
        {
            // A blank or repeated id is replaced with a fresh GUID, so the first palette with a
            // given id keeps it.
            if (string.IsNullOrWhiteSpace(palette.Id) || !seenIds.Add(palette.Id)) { palette.Id = Guid.NewGuid().ToString("N"); seenIds.Add(palette.Id); }
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Colors that are null or fail hex parsing are dropped. The rest are deduplicated on
            // their normalized hex, ignoring case, and capped at MaxColors.
            palette.Colors = (palette.Colors ?? new()).Where(c => c is not null && c.Normalize() && seen.Add(c.Hex)).Take(PaletteExporter.MaxColors).ToList();
            palette.Name = PaletteExporter.Sanitize(palette.Name);
            // Missing timestamps are filled in, with creation set to now and modification set to
            // creation.
            if (palette.CreatedUtc == default) palette.CreatedUtc = _utcNow();
            if (palette.ModifiedUtc == default) palette.ModifiedUtc = palette.CreatedUtc;
            sanitized.Add(palette);
        }
        // The list is rebuilt one palette at a time, so each name is checked only against those
        // already accepted. An earlier palette keeps its name, and a later duplicate gets a
        // number.
        _palettes = new List<Palette>();
        foreach (var p in sanitized) { p.Name = UniqueName(p.Name, null); _palettes.Add(p); }
        return _palettes;
    }

    /// <summary>
    /// Deep copy that also duplicates every color entry, so callers cannot reach stored objects.
    /// </summary>
    private static Palette Copy(Palette p) => new() { Id = p.Id, Name = p.Name, CreatedUtc = p.CreatedUtc, ModifiedUtc = p.ModifiedUtc, Colors = p.Colors.Select(c => new SavedColor { Hex = c.Hex, RgbText = c.RgbText, HslText = c.HslText, CreatedUtc = c.CreatedUtc }).ToList() };
    /// <summary>
    /// The TrySave result is not checked, so the in-memory change stays even if writing fails.
    /// LastSaveError is overwritten on every save.
    /// </summary>
    private void Save() { JsonFileStore.TrySave(_path, new PaletteFile { Palettes = _palettes }, out var error); LastSaveError = error; }
    private void Raise() => Changed?.Invoke(this, EventArgs.Empty);
}
