/*
 * Shows the color from one eyedropper pick as HEX, RGB and HSL, puts it on the clipboard, and
 * offers chips for adding it to palettes. After constructing it, the view calls OnColorPicked,
 * which records history, sets _current, refreshes every derived property and command state,
 * rebuilds the chips, and copies HEX automatically; ShowError is the alternative when no color
 * came back. The copy and palette commands stay disabled until a color is set. The constructor
 * subscribes to PaletteService.Changed so the chips follow palette edits, which is why Dispose
 * must be called to unhook it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Mvvm;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// One row of "add to palette" options: a palette the color could be added to.
/// </summary>
public sealed class PaletteChipViewModel
{
    public PaletteChipViewModel(string id, string name, bool containsCurrent)
    {
        Id = id;
        Name = name;
        // Only Label carries the check mark for a palette that already holds the current color;
        // Name keeps the bare palette name.
        Label = containsCurrent ? name + "  ✓" : name;
    }

    public string Id { get; }

    public string Name { get; }

    public string Label { get; }
}

/// <summary>
/// The result of an eyedropper pick and the "add to palette" chips. State is per-window:
/// the view calls <see cref="OnColorPicked"/> or <see cref="ShowError"/> right after
/// showing it.
/// </summary>
public sealed partial class ColorPickerViewModel : ObservableObject, IDisposable
{
    private readonly IClipboardService _clipboard;
    private readonly ColorHistoryService _history;
    private readonly PaletteService _palettes;
    /// <summary>
    /// Null until OnColorPicked runs; every text property, the swatch and each command's CanExecute
    /// key off this field.
    /// </summary>
    private Rgb? _current;
    private string _statusMessage = string.Empty;
    private bool _statusIsError;

    public ColorPickerViewModel(IClipboardService clipboard, ColorHistoryService history,
        PaletteService palettes, Action pickAgain)
    {
        _clipboard = clipboard;
        _history = history;
        _palettes = palettes;

        // RelayCommand cannot tell when _current changes, so SetCurrent calls RaiseCommandStates
        // to make the view query HasColor again.
        CopyHexCommand = new RelayCommand(() => CopyCurrent(ColorFormats.ToHex, "HEX"), () => HasColor);
        CopyRgbCommand = new RelayCommand(() => CopyCurrent(ColorFormats.ToRgbString, "RGB"), () => HasColor);
        CopyHslCommand = new RelayCommand(() => CopyCurrent(ColorFormats.ToHslString, "HSL"), () => HasColor);
        // Pick-again has no CanExecute because it does not need a current color.
        PickAgainCommand = new RelayCommand(pickAgain);
        // The parameter is cast with as string, so a missing or non-string parameter becomes null
        // and AddToPalette returns without a status.
        AddToPaletteCommand = new RelayCommand(p => AddToPalette(p as string), _ => HasColor);
        NewPaletteCommand = new RelayCommand(NewPaletteWithColor, () => HasColor);

        _palettes.Changed += OnPalettesChanged;
        // Chips are built before any pick so palettes show at once; with _current still null, none
        // of them gets a check mark.
        RebuildChips();
    }

    public ObservableCollection<PaletteChipViewModel> PaletteChips { get; } = new();

    public string Hex => _current is { } c ? ColorFormats.ToHex(c) : "—";

    public string RgbText => _current is { } c ? ColorFormats.ToRgbString(c) : "—";

    public string HslText => _current is { } c ? ColorFormats.ToHslString(c) : "—";

    public string SwatchColor => _current is { } c ? ColorFormats.ToHex(c) : "#00000000";

    public bool HasColor => _current is not null;

    public bool HasPalettes => PaletteChips.Count > 0;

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

    public ICommand CopyHexCommand { get; }

    public ICommand CopyRgbCommand { get; }

    public ICommand CopyHslCommand { get; }

    public ICommand PickAgainCommand { get; }

    public ICommand AddToPaletteCommand { get; }

    public ICommand NewPaletteCommand { get; }

    /// <summary>
    /// The eyedropper produced a color: record it, show it, and copy its HEX - it is the
    /// one format most people paste next, so the primary result lands on the clipboard
    /// without a second step.
    /// </summary>
    public void OnColorPicked(Rgb color)
    {
        // SetCurrent must run before CopyCurrent, because CopyCurrent returns silently while
        // _current is null.
        _history.Add(color);
        SetCurrent(color);
        CopyCurrent(ColorFormats.ToHex, "HEX", automatic: true);
    }

    public void ShowError(string message) => SetStatus(message, isError: true);

    /// <summary>
    /// Unhooking matters because the palette service's event would otherwise keep this window's
    /// view model referenced and rebuilding chips.
    /// </summary>
    public void Dispose() => _palettes.Changed -= OnPalettesChanged;

    private void SetCurrent(Rgb color)
    {
        _current = color;
        OnPropertyChanged(nameof(HasColor));
        OnPropertyChanged(nameof(Hex));
        OnPropertyChanged(nameof(RgbText));
        OnPropertyChanged(nameof(HslText));
        OnPropertyChanged(nameof(SwatchColor));
        RaiseCommandStates();
        RebuildChips();
    }

    private void CopyCurrent(Func<Rgb, string> format, string label, bool automatic = false)
    {
        // This guard also covers a command invoked before any pick, in case the view ignores
        // CanExecute.
        if (_current is not { } color)
        {
            return;
        }

        var text = format(color);
        if (_clipboard.TrySetText(text, out var error))
        {
            // The automatic path names only the picked text; a manual copy with label "RGB" reads
            // "Copied RGB: " followed by the formatted text.
            SetStatus(automatic ? $"Picked {text} - HEX copied to clipboard" : $"Copied {label}: {text}", isError: false);
        }
        else
        {
            // On failure the automatic path prefixes "Picked <text>, but " to the service's error,
            // or to the fallback text when the error is null; manual copies show only the error.
            SetStatus((automatic ? $"Picked {text}, but " : string.Empty) + (error ?? "the clipboard is not available."), isError: true);
        }
    }

    private void AddToPalette(string? paletteId)
    {
        if (_current is not { } color || paletteId is null)
        {
            return;
        }

        // The name is looked up before AddColor so each message can quote it, and it falls back to
        // "palette" when Find returns null.
        var name = _palettes.Find(paletteId)?.Name ?? "palette";
        switch (_palettes.AddColor(paletteId, color))
        {
            case AddColorResult.Added:
                SetStatus($"Added {ColorFormats.ToHex(color)} to \"{name}\"", isError: false);
                break;
            case AddColorResult.AlreadyPresent:
                SetStatus($"{ColorFormats.ToHex(color)} is already in \"{name}\"", isError: false);
                break;
            case AddColorResult.LimitReached:
                SetStatus($"\"{name}\" is full (256 colors)", isError: true);
                break;
            // Any result other than the three handled above is reported as a missing palette.
            default:
                SetStatus("That palette no longer exists.", isError: true);
                break;
        }
    }

    private void NewPaletteWithColor()
    {
        // A null result from Create is reported as the palette-count limit.
        var palette = _palettes.Create(null);
        if (palette is null)
        {
            SetStatus("You can have at most 100 palettes.", isError: true);
            return;
        }

        // Going through AddToPalette gives the new palette the current color and the same status
        // messages as a chip click.
        AddToPalette(palette.Id);
    }

    private void SetStatus(string message, bool isError)
    {
        StatusMessage = message;
        StatusIsError = isError;
    }

    private void RaiseCommandStates()
    {
        foreach (var command in new ICommand[] { CopyHexCommand, CopyRgbCommand, CopyHslCommand, AddToPaletteCommand, NewPaletteCommand })
        {
            ((RelayCommand)command).RaiseCanExecuteChanged();
        }
    }

    private void OnPalettesChanged(object? sender, EventArgs e) => RebuildChips();

    private void RebuildChips()
    {
        // Computed once per rebuild; null when there is no pick, so no chip is marked.
        var hex = _current is { } c ? ColorFormats.ToHex(c) : null;
        PaletteChips.Clear();
        foreach (var palette in _palettes.Palettes)
        {
            // Matches case-insensitively against each stored Hex, so "#ff3366" and "#FF3366" count
            // as the same color.
            var contains = hex is not null && palette.Colors.Any(x => string.Equals(x.Hex, hex, StringComparison.OrdinalIgnoreCase));
            PaletteChips.Add(new PaletteChipViewModel(palette.Id, palette.Name, contains));
        }

        // HasPalettes is derived from the chip count, so it has to be raised by hand after every
        // rebuild.
        OnPropertyChanged(nameof(HasPalettes));
    }
}
