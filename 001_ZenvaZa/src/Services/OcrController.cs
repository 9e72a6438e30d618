/*
 * Runs the text-capture flow. Start hides the main window, snapshots the whole virtual screen and
 * opens an overlay on every monitor, where one drag picks a rectangle. On release, Finish crops
 * the snapshot, encodes the crop as PNG and hands it, with the result window's language, to
 * OcrService on a worker task; the text lands in one reusable result window. The selection fields
 * live only while the overlay is open, while _window and _selectedPng live until the result window
 * closes. _recognitionVersion is bumped whenever a result is superseded so late OCR runs are
 * dropped, and _mainWasVisible decides whether the main window comes back when the flow ends.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Logging;
using ZenvaZa.Core.Ruler;
using ZenvaZa.Core.Shell;
using ZenvaZa.Native;
using ZenvaZa.Views;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using PixelFormats = System.Windows.Media.PixelFormats;

namespace ZenvaZa.Services;

internal sealed class OcrController : IDisposable
{
    private readonly IScreenCaptureService _capture;
    private readonly IClipboardService _clipboard;
    private readonly OcrService _ocr = new();
    private readonly WindowPlacementService _placement;
    private readonly IShellController _shell;
    /// <summary>
    /// Resolved at each notification; when it yields null the notification is skipped.
    /// </summary>
    private readonly Func<ITrayService?> _tray;

    private SelectionOverlaySession? _session;
    private RectSelection? _selection;
    private ScreenSnapshot? _snapshot;
    private OcrResultWindow? _window;
    /// <summary>
    /// PNG of the last accepted crop, kept so "recognize again" can rerun it without a new capture.
    /// </summary>
    private byte[]? _selectedPng;
    /// <summary>
    /// Set by Start and cleared by RestoreMainIfNeeded, so the main window is shown at most once
    /// per flow.
    /// </summary>
    private bool _mainWasVisible;
    private bool _keepMainVisibilityOnNextStart;
    private bool _disposed;
    /// <summary>
    /// Generation counter: each OCR run takes the next value and applies its result only if no
    /// later bump happened meanwhile.
    /// </summary>
    private int _recognitionVersion;

    public OcrController(IScreenCaptureService capture, IClipboardService clipboard,
        WindowPlacementService placement, IShellController shell, Func<ITrayService?> tray)
    {
        _capture = capture;
        _clipboard = clipboard;
        _placement = placement;
        _shell = shell;
        _tray = tray;
    }

    /// <summary>
    /// Only the overlay phase counts; an open result window alone leaves this false.
    /// </summary>
    public bool IsActive => _session is { IsOpen: true };
    public event EventHandler? SessionEnded;

    public void Start()
    {
        // Repeated starts while the overlay is up, or after disposal, are ignored.
        if (_disposed || IsActive)
            return;

        // When "select another area" restarts the flow, or an earlier result window is still
        // open, the main window is already hidden, so reading its visibility now would record
        // false and it would never come back; a pending true is kept.
        if (!_keepMainVisibilityOnNextStart)
            _mainWasVisible |= _shell.IsMainWindowVisible;
        // The keep flag is one-shot, so a later ordinary start reads the main window's visibility
        // again.
        _keepMainVisibilityOnNextStart = false;
        _shell.HideMainWindow();

        try
        {
            // Let the dispatcher run a render pass so the hidden main window is not captured.
            Application.Current.Dispatcher.Invoke(static () => { }, System.Windows.Threading.DispatcherPriority.Render);
            // The snapshot is taken before the overlays appear, so the crop comes from this frozen
            // image rather than from the overlay-covered screen.
            _snapshot = _capture.CaptureVirtualScreen();
            var monitors = MonitorHelper.GetMonitors();
            // Throwing here lands in the catch below, which tears down the half-built session and
            // reports the message.
            if (monitors.Count == 0)
                throw new ScreenCaptureException("Windows did not report any available monitors.");
            _session = new SelectionOverlaySession(monitors,
                "Drag over text to capture  •  Esc to cancel", Array.Empty<OverlayAction>());
            _selection = new RectSelection(_snapshot.Bounds);
            _session.PointerDown += OnDown;
            _session.PointerMove += OnMove;
            _session.PointerUp += OnUp;
            _session.KeyPressed += OnKey;
            _session.Cancelled += Cancel;
            _session.Show();
            Render();
        }
        catch (Exception ex)
        {
            // EndSelection disposes whatever session was created and drops the snapshot before the
            // main window is restored.
            FileLog.Error("Could not start OCR selection.", ex);
            EndSelection();
            RestoreMainIfNeeded();
            // A ScreenCaptureException's message is written for the user and shown as is; anything
            // else gets the generic text.
            _tray.Invoke()?.ShowNotification("OCR Text Capture", ex is ScreenCaptureException capture
                ? capture.Message
                : "Text selection could not start. Please try again.");
        }
    }

    public void Cancel()
    {
        // Once the overlay is gone, cancelling does nothing, so Escape cannot touch the result
        // window phase.
        if (!IsActive)
            return;
        EndSelection();
        RestoreMainIfNeeded();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        EndSelection();
        // Bumping the version makes any pending OCR result be dropped when it completes.
        _recognitionVersion++;
        if (_window is not null)
        {
            // Unhooked before Close so OnResultWindowClosed does not run during disposal.
            _window.Closed -= OnResultWindowClosed;
            _window.Close();
            _window = null;
        }
        _selectedPng = null;
    }

    private void OnDown()
    {
        if (_session is null || _selection is null) return;
        // Each press starts a new rectangle; unlike the ruler, there are no handles to adjust.
        _selection.BeginDraw(_session.Cursor);
        Render();
    }

    private void OnMove()
    {
        if (_session is null || _selection is null) return;
        // Moves without a press only re-render, so the hint stays current.
        if (_selection.Mode == SelectionMode.Drawing)
            _selection.Update(_session.Cursor);
        Render();
    }

    private void OnUp()
    {
        // A release with no press in this session is ignored.
        if (_session is null || _selection is null || _selection.Mode != SelectionMode.Drawing) return;
        _selection.Update(_session.Cursor);
        _selection.End();
        // When End leaves no rectangle, Finish is not called and the overlay stays open for
        // another drag.
        if (_selection.Current is { } rect)
            Finish(rect);
    }

    private void OnKey(Key key, ModifierKeys modifiers)
    {
        if (key == Key.Escape)
            Cancel();
    }

    private void Finish(PixelRect rect)
    {
        // Taken before EndSelection, which clears the field.
        var source = _snapshot;
        EndSelection();
        // Crops under 8 px on either side are rejected: a 200×6 drag fails the height check and
        // only notifies.
        if (source is null || !source.TryCrop(rect, out var image) || image.Bounds.Width < 8 || image.Bounds.Height < 8)
        {
            _tray.Invoke()?.ShowNotification("OCR Text Capture", "Select a larger area containing readable text.");
            RestoreMainIfNeeded();
            return;
        }

        try
        {
            _selectedPng = EncodePng(image);
            ShowResultWindow();
            // Not awaited; RecognizeAsync catches its own failures. _window is non-null because
            // ShowResultWindow has just set it.
            _ = RecognizeAsync(_selectedPng, _window!.SelectedLanguage);
        }
        catch (Exception ex)
        {
            FileLog.Error("Could not prepare image for OCR.", ex);
            _tray.Invoke()?.ShowNotification("OCR Text Capture",
                "The selected area could not be prepared for text recognition.");
            RestoreMainIfNeeded();
        }
    }

    /// <summary>
    /// Applies text only if, after the await, the controller is not disposed, no newer run or close
    /// has bumped the version, and the same window is still current.
    /// </summary>
    private async Task RecognizeAsync(byte[] png, string language)
    {
        if (_window is null) return;
        var targetWindow = _window;
        // Example: a retry during a run gives the first run 1 and the retry 2, so the first result
        // is discarded when it arrives.
        var version = ++_recognitionVersion;
        targetWindow.SetBusy("Recognizing text locally…");
        try
        {
            // Task.Run keeps the Tesseract work off the calling thread.
            var text = await Task.Run(() => _ocr.Recognize(png, language));
            if (_disposed || version != _recognitionVersion || !ReferenceEquals(targetWindow, _window)) return;
            targetWindow.SetResult(text, string.IsNullOrWhiteSpace(text)
                ? "No text was detected. Try selecting a tighter area with larger text."
                : $"Recognition complete · {text.Length:N0} characters");
        }
        catch (Exception ex)
        {
            FileLog.Warn("OCR recognition failed.", ex);
            if (_disposed || version != _recognitionVersion || !ReferenceEquals(targetWindow, _window))
                return;
            targetWindow.SetError(GetRecognitionErrorMessage(ex));
        }
    }

    /// <summary>
    /// Builds the status text for a failed recognition.
    /// </summary>
    private static string GetRecognitionErrorMessage(Exception exception)
    {
        // Missing models and invalid input already carry a message meant for the user.
        if (exception is System.IO.DirectoryNotFoundException or System.IO.FileNotFoundException)
            return exception.Message;
        if (exception is ArgumentException arg)
            return arg.Message;

        // Other failures use the innermost exception's message, or the type name when that message
        // is blank.
        var detail = exception.GetBaseException().Message;
        if (string.IsNullOrWhiteSpace(detail))
            detail = exception.GetType().Name;
        // Keep one bad native dump from turning into a wall of text in the results panel.
        if (detail.Length > 180)
            detail = detail[..180] + "…";
        return $"OCR failed ({exception.GetType().Name}): {detail}. " +
               "Check the local OCR models and try again.";
    }

    /// <summary>
    /// Reuses one result window; Closed is subscribed only when it is created, so re-showing never
    /// adds a second handler.
    /// </summary>
    private void ShowResultWindow()
    {
        if (_window is null)
        {
            _window = new OcrResultWindow(_clipboard, _placement, OnRecognizeAgain, OnSelectAnotherArea);
            _window.Closed += OnResultWindowClosed;
            _window.Show();
        }
        else if (!_window.IsVisible)
        {
            _window.Show();
        }
        _window.BringToFront();
    }

    private void OnRecognizeAgain()
    {
        // Uses the window's currently selected language, so changing it and retrying reruns the
        // same PNG in the new language.
        if (_selectedPng is not null && _window is not null)
            _ = RecognizeAsync(_selectedPng, _window.SelectedLanguage);
    }

    private void OnSelectAnotherArea()
    {
        // Supersede any in-flight recognition and close the current result, then start a
        // fresh selection while keeping the main window hidden.
        _recognitionVersion++;
        if (_window is not null)
        {
            // Unhooked first so the close does not call RestoreMainIfNeeded and bring the main
            // window back mid-flow.
            _window.Closed -= OnResultWindowClosed;
            _window.Close();
            _window = null;
        }
        _selectedPng = null;
        _keepMainVisibilityOnNextStart = true;
        // Through the shell, as the tile and the shortcut do, so the shortcuts rest during this
        // selection too.
        _shell.ActivateTool("ocr");
    }

    private void OnResultWindowClosed(object? sender, EventArgs e)
    {
        // Ignores Closed from a window that is no longer current.
        if (!ReferenceEquals(sender, _window)) return;
        _window!.Closed -= OnResultWindowClosed;
        _window = null;
        _selectedPng = null;
        // Drops any pending result for the closed window before the main window is restored.
        _recognitionVersion++;
        RestoreMainIfNeeded();
    }

    private void EndSelection()
    {
        // Can run repeatedly; SessionEnded fires only when an open overlay was actually closed.
        var wasOpen = _session is { IsOpen: true };
        _session?.Dispose();
        _session = null;
        _selection = null;
        _snapshot = null;
        if (wasOpen)
            SessionEnded?.Invoke(this, EventArgs.Empty);
    }

    private void Render()
    {
        if (_session is null || _selection is null) return;
        // The size label appears only once a rectangle exists.
        var text = _selection.Current is { } rect ? RulerText.Size(rect) : null;
        _session.Render(_selection.Current, false, true, text);
    }

    private void RestoreMainIfNeeded()
    {
        // After disposal the main window is not shown, but the flag is still cleared.
        if (_mainWasVisible && !_disposed)
            _shell.ShowMainWindow();
        _mainWasVisible = false;
    }

    private static byte[] EncodePng(ScreenSnapshot snapshot)
    {
        // Assumes tightly packed 32-bit BGR rows whose fourth byte GDI leaves at 0: read as alpha,
        // Tesseract would see a blank page. The stride is width × 4, checked so an overflow throws
        // instead of wrapping.
        var source = BitmapSource.Create(snapshot.Bounds.Width, snapshot.Bounds.Height, 96, 96,
            PixelFormats.Bgr32, null, snapshot.Pixels.ToArray(), checked(snapshot.Bounds.Width * 4));
        // Freezing makes the bitmap immutable before it is encoded.
        source.Freeze();
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        // The PNG carries 96 DPI and the crop's pixel size.
        return stream.ToArray();
    }
}
