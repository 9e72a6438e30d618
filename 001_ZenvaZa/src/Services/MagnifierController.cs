using System;
using System.Windows.Threading;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Native;
using ZenvaZa.Views;

namespace ZenvaZa.Services;

/// <summary>
/// Opens and closes the magnifier window and refreshes it from a dispatcher timer that
/// only runs while the window is open and not minimized.
/// </summary>
internal sealed class MagnifierController : IDisposable
{
    private static readonly TimeSpan NormalRefreshInterval = TimeSpan.FromMilliseconds(40);
    private static readonly TimeSpan CaptureFailureRetryInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Extra pixels, beyond half the sample size, around the window within which the
    /// capture pauses, so the magnifier does not magnify itself.
    /// </summary>
    private const int PauseMarginPixels = 4;

    private readonly IScreenCaptureService _capture;
    private readonly WindowPlacementService _placement;
    private readonly MagnifierViewModel _viewModel;
    /// <summary>
    /// Background priority lets ticks run after pending input and rendering work.
    /// </summary>
    private readonly DispatcherTimer _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = NormalRefreshInterval };

    private MagnifierWindow? _window;
    private bool _captureFailureReported;

    public MagnifierController(
        IScreenCaptureService capture,
        ISettingsService settings,
        ZenvaZa.Core.Capture.IClipboardService clipboard,
        WindowPlacementService placement)
    {
        _capture = capture;
        _placement = placement;
        _viewModel = new MagnifierViewModel(settings, clipboard);

        // Zoom or loupe-size changes must take effect on the next frame rather than
        // waiting out the remainder of the current tick.
        _viewModel.ViewSettingsChanged += (_, _) => Tick();

        _timer.Tick += (_, _) => Tick();
    }

    public bool IsOpen => _window is not null;

    public void Toggle()
    {
        if (_window is not null)
        {
            _window.Close();
            return;
        }

        // Resetting this lets a newly opened window report its first capture failure again.
        _captureFailureReported = false;

        _window = new MagnifierWindow(_viewModel, _placement);
        _window.Closed += (_, _) =>
        {
            // This runs whether Toggle, Dispose or the user closes the window. It stops the timer
            // and allows a new window next time.
            _timer.Stop();
            _window = null;
        };
        _window.StateChanged += (_, _) => UpdateTimer();

        _window.Show();
        _window.Activate();

        UpdateTimer();
        Tick();
    }

    public void Dispose()
    {
        _timer.Stop();
        _window?.Close();
        _window = null;
    }

    private void UpdateTimer()
    {
        // No point burning CPU watching the screen behind a minimized window.
        if (_window is not null && _window.WindowState != System.Windows.WindowState.Minimized)
        {
            _timer.Start();
        }
        else
        {
            _timer.Stop();
        }
    }

    private void Tick()
    {
        var window = _window;
        // ViewSettingsChanged can call Tick while the window is closed or minimized, so Tick
        // returns early then.
        if (window is null || window.WindowState == System.Windows.WindowState.Minimized)
        {
            return;
        }

        var cursor = MonitorHelper.GetCursor();
        var size = _viewModel.SampleSize;

        // When the window's pixel rectangle is unknown, capture goes ahead without the pause
        // check.
        if (_placement.GetPixelRect(window) is { } windowRect)
        {
            // Integer division. With SampleSize 11, margin = 5 + 4 = 9. A 200×100 window at
            // (500,300) then blocks (491,291) with size 218×118.
            var margin = size / 2 + PauseMarginPixels;

            var blocked = new Core.Layout.PixelRect(
                windowRect.X - margin,
                windowRect.Y - margin,
                windowRect.Width + 2 * margin,
                windowRect.Height + 2 * margin);

            // The sample area would overlap the window itself: pause instead of
            // magnifying it.
            if (blocked.Contains(cursor))
            {
                _viewModel.SetPaused(true);
                return;
            }
        }

        _viewModel.SetPaused(false);

        try
        {
            var frame = ZenvaZa.Core.Magnifier.MagnifierFrame.Compose(
                _capture.VirtualBounds, cursor, size, _capture.CaptureRegion);

            window.ShowFrame(frame);
            _viewModel.UpdateSample(frame);

            // A success restores the normal rate and lets the next failure be reported again.
            _timer.Interval = NormalRefreshInterval;
            _captureFailureReported = false;
        }
        catch (ScreenCaptureException exception)
        {
            // A run of failures is logged and shown once. The timer keeps retrying at the slower
            // interval.
            if (!_captureFailureReported)
            {
                _captureFailureReported = true;
                Core.Logging.FileLog.Warn("Magnifier capture failed; retrying at a reduced rate.", exception);
                _viewModel.ShowError(exception.Message);
            }

            _timer.Interval = CaptureFailureRetryInterval;
        }
    }
}
