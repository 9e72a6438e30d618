using System.Windows;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Logging;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Views;

namespace ZenvaZa.Services;

/// <summary>
/// Takes a screenshot of the whole virtual screen with the app's own windows out of the way, and
/// shows it in the one screenshot window to copy or save. The main window comes back when that
/// window closes, if it was visible before.
/// </summary>
internal sealed class ScreenshotController : IDisposable
{
    private readonly IScreenCaptureService _capture;
    private readonly WindowPlacementService _placement;
    private readonly IShellController _shell;
    private readonly ScreenshotViewModel _viewModel;

    private ScreenshotWindow? _window;
    private bool _mainWasVisible;

    public ScreenshotController(IScreenCaptureService capture, ISettingsService settings, IClipboardService clipboard,
        WindowPlacementService placement, IShellController shell, Func<ITrayService?> tray)
    {
        _capture = capture;
        _placement = placement;
        _shell = shell;
        _viewModel = new ScreenshotViewModel(settings, clipboard, Capture)
        {
            Notify = (title, message) => tray()?.ShowNotification(title, message)
        };
    }

    public void Start()
    {
        // With the window already open the main window is hidden by the first screenshot, so
        // its visibility then says nothing about how the user left it.
        if (_window is null)
        {
            _mainWasVisible = _shell.IsMainWindowVisible;
        }

        Capture();
        if (_window is null)
        {
            _window = new ScreenshotWindow(_viewModel, _placement);
            _window.Closed += OnWindowClosed;
            _window.Show();
        }

        _window.BringToFront();
    }

    public void Dispose()
    {
        if (_window is not null)
        {
            // Detached first, so closing during exit does not bring the main window back.
            _window.Closed -= OnWindowClosed;
            _window.Close();
            _window = null;
        }
    }

    /// <summary>The first screenshot, and Retake.</summary>
    private void Capture()
    {
        _shell.HideMainWindow();
        _window?.Hide();
        try
        {
            // Let a render pass run so the hidden windows are not in the capture.
            Application.Current.Dispatcher.Invoke(static () => { }, System.Windows.Threading.DispatcherPriority.Render);
            var snapshot = _capture.CaptureVirtualScreen();
            if (snapshot.IsEntirelyBlack())
            {
                _viewModel.ShowError("The screenshot came back entirely black. A locked screen or protected content can cause this; try again.");
            }
            else
            {
                var image = new CapturedImage(snapshot.Pixels.ToArray(), snapshot.Bounds.Width, snapshot.Bounds.Height);
                _viewModel.SetCapture(image.Bgra, image.Width, image.Height);
            }
        }
        catch (ScreenCaptureException exception)
        {
            FileLog.Warn("Screenshot capture failed.", exception);
            _viewModel.ShowError(exception.Message);
        }

        _window?.Show();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        _window = null;
        // The pixels of a whole desktop are large; nothing needs them once the window is gone.
        _viewModel.ClearCapture();
        if (_mainWasVisible)
        {
            _shell.ShowMainWindow();
        }
    }
}
