using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Mvvm;
using ZenvaZa.Core.Storage;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// One palette, ready to display. It owns nothing but its own copy of what is
/// on screen: every change is pushed up to <see cref="PalettesViewModel"/>,
/// which writes it back to the service.
/// </summary>
public sealed class PaletteItemViewModel : ObservableObject
{
    private readonly PalettesViewModel _owner;
    private string _name;

    public PaletteItemViewModel(PalettesViewModel owner, Palette palette)
    {
        _owner = owner;

        Id = palette.Id;
        _name = palette.Name;

        foreach (var color in palette.Colors)
        {
            Colors.Add(new PaletteColorViewModel(
                color.Hex,
                hex => owner.CopyHex(hex),
                hex => owner.RemoveColor(Id, hex)));
        }

        DeleteCommand = new RelayCommand(() => owner.Delete(Id));
        ExportJsonCommand = new RelayCommand(() => owner.Export(Id, asCss: false));
        ExportCssCommand = new RelayCommand(() => owner.Export(Id, asCss: true));
    }

    /// <summary>
    /// What identifies the palette.
    /// </summary>
    public string Id { get; }

    public string Name
    {
        get => _name;
        set
        {
            // An unchanged name skips the save and raises no notification.
            if (value == _name)
            {
                return;
            }

            // Only keep the new name if it survived being saved.
            if (_owner.Rename(Id, value))
            {
                _name = PaletteExporter.Sanitize(value);
            }

            // This is raised even when the rename was refused, so a bound text box snaps back to
            // the stored name. On success the stored name is the sanitized form, not the typed
            // one.
            OnPropertyChanged();
        }
    }

    public ObservableCollection<PaletteColorViewModel> Colors { get; } = new();

    /// <summary>
    /// For example "1 color", "0 colors", "3 colors".
    /// </summary>
    public string CountText => Colors.Count == 1 ? "1 color" : $"{Colors.Count} colors";

    /// <summary>
    /// True when the palette holds no colors.
    /// </summary>
    public bool IsEmpty => Colors.Count == 0;

    public ICommand DeleteCommand { get; }

    public ICommand ExportJsonCommand { get; }

    public ICommand ExportCssCommand { get; }
}

/// <summary>
/// The Palettes tab: the saved palettes, and the commands to manage them.
///
/// It watches the service rather than keeping its own copy, so a colour picked
/// anywhere in the app appears here the moment it is saved.
/// </summary>
public sealed class PalettesViewModel : ObservableObject, IDisposable
{
    private readonly PaletteService _palettes;
    private readonly IClipboardService _clipboard;

    private string _newPaletteName = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _statusIsError;

    public PalettesViewModel(PaletteService palettes, IClipboardService clipboard)
    {
        _palettes = palettes;
        _clipboard = clipboard;

        CreateCommand = new RelayCommand(Create);
        ImportCommand = new RelayCommand(Import);

        // Dispose must remove this handler, or the service keeps this view model alive and keeps
        // rebuilding it.
        _palettes.Changed += OnChanged;

        Rebuild();
    }

    public ObservableCollection<PaletteItemViewModel> Items { get; } = new();

    /// <summary>
    /// The file-name chooser the save button uses. A delegate, so the desktop
    /// target supplies the dialog and this assembly never names it.
    /// </summary>
    public Func<string, string, string?>? ChooseSaveFile { get; set; }

    /// <summary>
    /// Which file to import. Returns null when the user backed out.
    /// </summary>
    public Func<string?>? ChooseOpenFile { get; set; }

    public bool HasItems => Items.Count > 0;

    public string NewPaletteName
    {
        get => _newPaletteName;
        set => SetProperty(ref _newPaletteName, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool StatusIsError
    {
        get => _statusIsError;
        private set => SetProperty(ref _statusIsError, value);
    }

    public ICommand CreateCommand { get; }

    public ICommand ImportCommand { get; }

    public void Dispose()
    {
        _palettes.Changed -= OnChanged;
    }

    internal void CopyHex(string hex)
    {
        if (_clipboard.TrySetText(hex, out var error))
        {
            SetStatus("Copied " + hex, isError: false);
        }
        else
        {
            SetStatus(error ?? "Could not copy to the clipboard.", isError: true);
        }
    }

    /// <returns><c>true</c> if the rename was saved.</returns>
    internal bool Rename(string id, string name)
    {
        if (_palettes.Rename(id, name))
        {
            return true;
        }

        SetStatus("A palette needs a name.", isError: true);
        return false;
    }

    internal void RemoveColor(string id, string hex)
    {
        _palettes.RemoveColor(id, hex);
    }

    internal void Delete(string id)
    {
        // The name is read before deleting, because Find no longer returns the palette afterwards.
        var name = _palettes.Find(id)?.Name;

        if (_palettes.Delete(id))
        {
            SetStatus("Deleted \"" + name + "\"", isError: false);
        }
    }

    internal void Export(string id, bool asCss)
    {
        var palette = _palettes.Find(id);
        if (palette is null)
        {
            return;
        }

        var extension = asCss ? ".css" : ".json";
        var suggested = PaletteExporter.Slug(palette.Name) + extension;

        // When no chooser is supplied, Invoke is skipped and the export quietly does nothing, just
        // as when the user cancels.
        var chosen = ChooseSaveFile?.Invoke(suggested, extension);
        if (chosen is null)
        {
            return;
        }

        // The path still has to pass the same checks as any other: no empty
        // name, no extension the user did not ask for.
        if (!SafeFile.TryValidatePath(chosen, new[] { extension }, mustExist: false, out var path, out var error))
        {
            SetStatus(error, isError: true);
            return;
        }

        var text = asCss ? PaletteExporter.ToCss(palette) : PaletteExporter.ToJson(palette);

        try
        {
            SafeFile.WriteAllTextAtomic(path, text);
            SetStatus("Exported \"" + palette.Name + "\" to " + Path.GetFileName(path), isError: false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            SetStatus("Could not write the file: " + exception.Message, isError: true);
        }
    }

    private void Create()
    {
        // Null from the service is reported as the palette limit.
        var palette = _palettes.Create(NewPaletteName);
        if (palette is null)
        {
            SetStatus("You can have at most 100 palettes.", isError: true);
            return;
        }

        // The box is cleared only on success, so a refused name stays there to edit.
        NewPaletteName = string.Empty;
        SetStatus("Created \"" + palette.Name + "\"", isError: false);
    }

    private void Import()
    {
        var chosen = ChooseOpenFile?.Invoke();
        if (chosen is null)
        {
            return;
        }

        if (!SafeFile.TryValidatePath(chosen, new[] { ".json" }, mustExist: true,
                out var path, out var error))
        {
            SetStatus(error, isError: true);
            return;
        }

        string text;

        try
        {
            // The limit of 262144 bytes (256 × 1024, so 256 KiB) is checked before the whole file
            // is read into memory.
            if (new FileInfo(path).Length > 262144L)
            {
                SetStatus("The file is too large to be a palette.", isError: true);
                return;
            }

            text = File.ReadAllText(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            SetStatus("Could not read the file: " + exception.Message, isError: true);
            return;
        }

        if (!PaletteExporter.TryImport(text, out var palette, out var problem))
        {
            SetStatus("Import failed: " + problem, isError: true);
            return;
        }

        // TryImport succeeded, so palette is set. A null from Add is reported with the same limit
        // message as Create.
        var saved = _palettes.Add(palette!);

        SetStatus(saved is null
                ? "You can have at most 100 palettes."
                : $"Imported \"{saved.Name}\" ({saved.Colors.Count} colors)",
            isError: saved is null);
    }

    private void SetStatus(string message, bool isError)
    {
        StatusMessage = message;
        StatusIsError = isError;
    }

    private void OnChanged(object? sender, EventArgs e)
    {
        Rebuild();
    }

    private void Rebuild()
    {
        // Every change throws away all item view models and builds fresh ones from the service, so
        // items hold no state beyond what the service has.
        Items.Clear();

        foreach (var palette in _palettes.Palettes)
        {
            Items.Add(new PaletteItemViewModel(this, palette));
        }

        // Items.Clear and Items.Add do not notify HasItems, so it is raised by hand.
        OnPropertyChanged(nameof(HasItems));
    }
}
