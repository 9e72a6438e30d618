/*
 * Holds the zoom tool's display state: the zoom steps, the grid toggle, and the latest sample's
 * center color and cursor position. Zoom and ShowGrid have no fields of their own; they read from
 * and write to ISettingsService, and each change raises ViewSettingsChanged so the window can
 * resize. The window feeds each MagnifierSample through UpdateSample and reports hover pauses
 * through SetPaused. ZoomOptionViewModel rows call back into SetZoom, and RefreshSelection marks
 * the row whose value equals the stored zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Magnifier;
using ZenvaZa.Core.Mvvm;
using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// One row of the zoom picker. Selection is driven by the view model's
/// current zoom, so only the selected row reports <see cref="IsSelected"/>.
/// </summary>
public sealed class ZoomOptionViewModel : ObservableObject
{
    /// <summary>
    /// Written only from RefreshSelection; the row never updates itself.
    /// </summary>
    private bool _isSelected;

    public ZoomOptionViewModel(int value, Action<int> select)
    {
        Value = value;
        // Each command captures its own row's value, so clicking a row asks for exactly that zoom.
        SelectCommand = new RelayCommand(() => select(value));
    }

    public int Value { get; }

    public string Label => $"{Value}×";

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public ICommand SelectCommand { get; }
}

/// <summary>
/// The zoom tool's state. Zoom and grid mirror into the tool's settings block, so a
/// zoom picked here is the one the tool next opens with.
/// </summary>
public sealed partial class MagnifierViewModel : ObservableObject
{
    private readonly ISettingsService _settings;
    private readonly IClipboardService _clipboard;
    private Rgb? _center;
    private PixelPoint? _position;
    private bool _isPaused;
    private string _statusMessage = string.Empty;
    private bool _statusIsError;

    public MagnifierViewModel(ISettingsService settings, IClipboardService clipboard)
    {
        _settings = settings;
        _clipboard = clipboard;

        ZoomOptions = AppSettings.AllowedMagnifierZooms
            .Select(z => new ZoomOptionViewModel(z, SetZoom))
            .ToList();
        // Runs before any command exists so the row matching the stored zoom starts selected; if
        // the stored zoom is not in the allowed list, no row is selected.
        RefreshSelection();

        // Whatever Step returns still passes through SetZoom's checks, so a value equal to the
        // current zoom or outside the allowed list changes nothing.
        ZoomInCommand = new RelayCommand(() => SetZoom(MagnifierGeometry.Step(Zoom, 1)));
        ZoomOutCommand = new RelayCommand(() => SetZoom(MagnifierGeometry.Step(Zoom, -1)));
        ToggleGridCommand = new RelayCommand(() => ShowGrid = !ShowGrid);
        // Disabled until the first sample arrives; UpdateSample re-raises its state.
        CopyHexCommand = new RelayCommand(CopyHex, () => HasSample);
    }

    /// <summary>
    /// Zoom/grid changed while the window is open: the window renormalizes its bounds,
    /// so the bitmap keeps its physical size.
    /// </summary>
    public event EventHandler? ViewSettingsChanged;

    public IReadOnlyList<ZoomOptionViewModel> ZoomOptions { get; }

    /// <summary>
    /// Read from settings on every access, so the view only learns of a new value through the
    /// notifications raised in SetZoom.
    /// </summary>
    public int Zoom => _settings.Current.DefaultMagnifierZoom;

    /// <summary>
    /// Derived from Zoom, so SetZoom raises it together with Zoom and ZoomText.
    /// </summary>
    public int SampleSize => MagnifierGeometry.SampleSize(Zoom);

    public string ZoomText => $"{Zoom}×";

    public bool ShowGrid
    {
        get => _settings.Current.PixelGridEnabled;
        set
        {
            // Comparing first means that setting the same value writes no settings and fires no
            // ViewSettingsChanged.
            if (value != _settings.Current.PixelGridEnabled)
            {
                _settings.Update(s => s.PixelGridEnabled = value);
                OnPropertyChanged();
                ViewSettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public bool HasSample => _center is not null;

    public string CenterHex => _center is { } c ? ColorFormats.ToHex(c) : "—";

    public string CenterRgbText => _center is { } c ? ColorFormats.ToRgbString(c) : "—";

    /// <summary>Backs the swatch tile; clear when there is nothing to show.</summary>
    public string SwatchColor => _center is { } c ? ColorFormats.ToHex(c) : "#00000000";

    public string CursorText => _position is { } p ? $"X {p.X}   Y {p.Y}" : "—";

    public bool IsPaused
    {
        get => _isPaused;
        private set => SetProperty(ref _isPaused, value);
    }

    public string PauseText => "Paused while the pointer is over or next to this window - move it away to continue.";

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

    public ICommand ZoomInCommand { get; }

    public ICommand ZoomOutCommand { get; }

    public ICommand ToggleGridCommand { get; }

    public ICommand CopyHexCommand { get; }

    /// <summary>
    /// Set the zoom (a no-op when unchanged or not an allowed step) and tell the window
    /// it must renormalize.
    /// </summary>
    public void SetZoom(int zoom)
    {
        // Rejecting disallowed values here keeps the settings zoom within AllowedMagnifierZooms
        // whenever it is set through this method.
        if (!AppSettings.AllowedMagnifierZooms.Contains(zoom) || zoom == Zoom)
        {
            return;
        }

        // Settings are written first because Zoom reads from them; RefreshSelection and the
        // notifications after it would otherwise still see the old zoom.
        _settings.Update(s => s.DefaultMagnifierZoom = zoom);
        RefreshSelection();
        OnPropertyChanged(nameof(Zoom));
        OnPropertyChanged(nameof(ZoomText));
        OnPropertyChanged(nameof(SampleSize));
        ViewSettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// There is no equality check, so every sample raises all five notifications even when the
    /// color and position are unchanged.
    /// </summary>
    public void UpdateSample(MagnifierSample sample)
    {
        _center = sample.CenterColor;
        _position = sample.Center;
        OnPropertyChanged(nameof(HasSample));
        OnPropertyChanged(nameof(CenterHex));
        OnPropertyChanged(nameof(CenterRgbText));
        OnPropertyChanged(nameof(SwatchColor));
        OnPropertyChanged(nameof(CursorText));
        ((RelayCommand)CopyHexCommand).RaiseCanExecuteChanged();
    }

    /// <summary>
    /// SetProperty raises a change only when the flag actually flips, so repeated calls with the
    /// same value are cheap.
    /// </summary>
    public void SetPaused(bool paused) => IsPaused = paused;

    public void ShowError(string message)
    {
        StatusMessage = message;
        StatusIsError = true;
    }

    private void CopyHex()
    {
        if (_center is not { } color)
        {
            return;
        }

        // Copies the center color of the last sample received, not the pixel under the cursor at
        // the moment of the click.
        var hex = ColorFormats.ToHex(color);
        if (_clipboard.TrySetText(hex, out var error))
        {
            StatusMessage = $"Copied {hex}";
            StatusIsError = false;
        }
        else
        {
            // The fallback text is used when the clipboard service reports failure without a
            // message.
            StatusMessage = error ?? "Could not copy to the clipboard.";
            StatusIsError = true;
        }
    }

    private void RefreshSelection()
    {
        foreach (var option in ZoomOptions)
        {
            // Every row is rewritten on each call, so the previously selected row is cleared as
            // well.
            option.IsSelected = option.Value == Zoom;
        }
    }
}
