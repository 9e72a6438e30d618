using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Native;
using ZenvaZa.Views;

namespace ZenvaZa.Services;

/// <summary>
/// Runs one colour pick. It captures the virtual screen once, covers each monitor with an overlay,
/// and reads every pixel from that frozen snapshot instead of the live screen. A pick ends in the
/// result window or in the caller's callbacks.
/// </summary>
internal sealed class ColorPickerController : IDisposable
{
    private readonly IScreenCaptureService _capture;
    private readonly WindowPlacementService _placement;
    private readonly Func<ZenvaZa.Core.Shell.ITrayService?> _tray;
    private readonly ColorPickerViewModel _viewModel;
    private readonly Action<Rgb>? _onPicked;
    private readonly Action<string>? _onError;
    private readonly List<ColorPickerOverlayWindow> _overlays = new();

    private ColorPickerWindow? _window;
    private ScreenSnapshot? _snapshot;
    private bool _windowWasVisible;

    public ColorPickerController(
        IScreenCaptureService capture,
        ZenvaZa.Core.Capture.IClipboardService clipboard,
        ColorHistoryService history,
        PaletteService palettes,
        WindowPlacementService placement,
        Func<ZenvaZa.Core.Shell.ITrayService?> tray,
        Action<Rgb>? onPicked = null,
        Action<string>? onError = null)
    {
        _capture = capture;
        _placement = placement;
        _tray = tray;
        _onPicked = onPicked;
        _onError = onError;
        // The view model starts a new pick through this controller.
        _viewModel = new ColorPickerViewModel(clipboard, history, palettes, () => Start());
    }

    public ColorPickerViewModel ViewModel => _viewModel;

    public event EventHandler? SessionEnded;

    /// <summary>Whether the overlay paints the magnified pixel grid under the cursor. The
    /// color readout is always shown; see <see cref="ColorPickerOverlayWindow"/>.</summary>
    public bool ShowMagnifiedLoupe { get; set; }

    /// <summary>
    /// A pick is in progress exactly while overlays exist. EndPicking clears them, so every way out
    /// of a pick resets this.
    /// </summary>
    public bool IsPicking => _overlays.Count > 0;

    public void Start()
    {
        // A second Start during a pick is ignored.
        if (IsPicking)
        {
            return;
        }

        // Cancel uses this to restore the result window. A committed pick shows that window
        // through ShowResultWindow instead.
        _windowWasVisible = _window is { IsVisible: true };
        _window?.Hide();

        try
        {
            // Let a render pass run first so the hidden result window is not part of the capture.
            Application.Current.Dispatcher.Invoke(static () => { }, System.Windows.Threading.DispatcherPriority.Render);
            _snapshot = _capture.CaptureVirtualScreen();
        }
        catch (ScreenCaptureException exception)
        {
            Core.Logging.FileLog.Warn("Color picker capture failed.", exception);
            Fail(exception.Message);
            return;
        }

        // Without a monitor there is nothing to place an overlay on; report the failure.
        var monitors = MonitorHelper.GetMonitors();
        if (monitors.Count == 0)
        {
            Fail("No monitors were reported by Windows.");
            return;
        }

        try
        {
        foreach (var monitor in monitors)
        {
            var overlay = new ColorPickerOverlayWindow(monitor.Bounds);
            // The overlay joins the list before it is shown, so an exception during Show still
            // lets Fail close it through EndPicking.
            _overlays.Add(overlay);
            overlay.PointerMoved += OnPointerMoved;
            overlay.Nudged += RefreshSample;
            overlay.Committed += OnCommitted;
            overlay.Cancelled += Cancel;
            overlay.DeactivatedCheck += OnOverlayDeactivated;
        }

        // Every overlay is created and wired before any is shown, so events raised while showing
        // reach the controller.
        foreach (var overlay in _overlays)
        {
            overlay.Show();
        }

        // Draw the first sample right away rather than waiting for the pointer to move.
        RefreshSample();
        }
        catch (Exception exception)
        {
            // Tear down whatever overlays came up and leave the picker in a clean,
            // usable state instead of crashing the desktop with a Show() exception.
            Core.Logging.FileLog.Error("Could not start the Color Picker overlays.", exception);
            Fail("Color Picker could not start. Please try again.");
        }
    }

    public void Cancel()
    {
        if (!IsPicking)
        {
            return;
        }

        EndPicking();

        if (_windowWasVisible)
        {
            _window?.Show();
        }
    }

    public void Dispose()
    {
        EndPicking();
        _window?.Close();
        _window = null;
        _viewModel.Dispose();
    }

    private void OnPointerMoved(ColorPickerOverlayWindow source) => RefreshSample();

    private void RefreshSample()
    {
        if (_snapshot is null)
        {
            return;
        }

        var cursor = MonitorHelper.GetCursor();
        var hasSample = _snapshot.TryGetPixel(cursor, out var rgb);
        // The loupe is a bitmap render per sample, so it is skipped when the user has
        // turned it off — the readout does not need it.
        var loupe = hasSample && ShowMagnifiedLoupe ? ComposeLoupe(_snapshot, cursor) : null;

        foreach (var overlay in _overlays)
        {
            // Only the overlay under the pointer draws the sample. When the cursor lies outside
            // the snapshot, each overlay showing a pointer hides it.
            if (hasSample && overlay.IsMouseOver)
            {
                overlay.ShowSample(rgb, cursor, overlay.PointerDip, loupe);
            }
            else if (overlay.ShowsPointer)
            {
                // The cursor is on another monitor's overlay now; this one stops drawing the sample.
                overlay.HideSample();
            }
        }
    }

    private void OnCommitted(ColorPickerOverlayWindow source)
    {
        // The pixel is read at commit time from the snapshot at the current cursor. A cursor
        // outside the snapshot turns the commit into a cancel.
        var snapshot = _snapshot;
        var cursor = MonitorHelper.GetCursor();

        if (snapshot is null || !snapshot.TryGetPixel(cursor, out var rgb))
        {
            Cancel();
            return;
        }

        // The overlays close and SessionEnded fires before the caller or the result window sees
        // the colour.
        EndPicking();
        _viewModel.OnColorPicked(rgb);

        // When a caller supplied a callback, the result window is not shown.
        if (_onPicked is not null)
        {
            _onPicked(rgb);
            return;
        }

        ShowResultWindow();
    }

    /// <summary>Composes the loupe from the snapshot; returns null when the needed region
    /// lies outside the snapshot.</summary>
    private static Core.Magnifier.MagnifierSample? ComposeLoupe(ScreenSnapshot snapshot, PixelPoint cursor)
    {
        try
        {
            // A failed crop is turned into a ScreenCaptureException so that Compose aborts and
            // this returns null. The readout is still shown without the loupe.
            return Core.Magnifier.MagnifierFrame.Compose(snapshot.Bounds, cursor, 11,
                region => snapshot.TryCrop(region, out var crop) ? crop : throw new ScreenCaptureException("Outside the snapshot.", null));
        }
        catch (ScreenCaptureException)
        {
            return null;
        }
    }

    private void OnOverlayDeactivated()
    {
        // Once no overlay is active any more, the pick is cancelled.
        if (IsPicking && !_overlays.Any(static o => o.IsActive))
        {
            Cancel();
        }
    }

    private void EndPicking()
    {
        // Read before clearing, so SessionEnded fires only when a pick actually ended. Dispose and
        // repeated calls stay silent.
        var wasPicking = _overlays.Count > 0;

        // Handlers are removed before Close, so closing an overlay cannot re-enter Cancel. The
        // loop runs over a copy of the list.
        foreach (var overlay in _overlays.ToList())
        {
            overlay.PointerMoved -= OnPointerMoved;
            overlay.Nudged -= RefreshSample;
            overlay.Committed -= OnCommitted;
            overlay.Cancelled -= Cancel;
            overlay.DeactivatedCheck -= OnOverlayDeactivated;
            overlay.Close();
        }

        _overlays.Clear();
        _snapshot = null;

        if (wasPicking)
        {
            SessionEnded?.Invoke(this, EventArgs.Empty);
        }
    }

    private void ShowResultWindow()
    {
        if (_window is null)
        {
            _window = new ColorPickerWindow(_viewModel, _placement);
            // When the user closes the window, the reference is dropped and the next result
            // creates a new window.
            _window.Closed += (_, _) => _window = null;
            _window.Show();
        }
        else if (!_window.IsVisible)
        {
            _window.Show();
        }

        _window.BringToFront();
    }

    /// <summary>Reports a capture/monitor failure in the view model and the notification
    /// area, then to the caller's error callback when one requested the pick, otherwise in
    /// the regular result window.</summary>
    private void Fail(string message)
    {
        EndPicking();
        _viewModel.ShowError(message);

        _tray()?.ShowNotification("Color Picker", message);

        if (_onPicked is not null)
        {
            _onError?.Invoke(message);
        }
        else
        {
            ShowResultWindow();
        }
    }
}
