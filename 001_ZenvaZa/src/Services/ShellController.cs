using System.Windows;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Views;

namespace ZenvaZa.Services;

/// <summary>
/// The shell: owns the main window, the tray icon and the tool controllers, and routes the tool
/// tiles, the tray menu and the global shortcuts to them.
/// </summary>
internal sealed class ShellController : IShellController
{
    private readonly ISettingsService _settings;
    private readonly PaletteService _palettes;
    private readonly IClipboardService _clipboard;
    private readonly WindowPlacementService _placement;
    private readonly HotkeyService _hotkeys;
    private readonly TrayService _tray;
    private readonly ColorPickerController _colorPicker;
    private readonly MagnifierController _magnifier;
    private readonly RulerController _ruler;
    private readonly OcrController _ocr;
    private readonly ScreenshotController _screenshot;
    private readonly MainViewModel _mainViewModel;
    private readonly MainWindow _mainWindow;
    private readonly StartupService _startup = new();
    private readonly DiagnosticsProvider _diagnostics;
    private PalettesWindow? _palettesWindow;
    private SettingsWindow? _settingsWindow;

    /// <summary>
    /// Set while a tool starts: a tool that hides the main window to capture the screen must not
    /// bring up the tray hint, which would land in the capture.
    /// </summary>
    private bool _startingTool;

    public ShellController(ISettingsService settings, PaletteService palettes, ColorHistoryService history,
        IClipboardService clipboard, IScreenCaptureService capture, HotkeyService hotkeys, WindowPlacementService placement)
    {
        _settings = settings;
        _palettes = palettes;
        _clipboard = clipboard;
        _placement = placement;
        _hotkeys = hotkeys;
        _diagnostics = new DiagnosticsProvider(settings, hotkeys);
        _tray = new TrayService(this);
        _colorPicker = new ColorPickerController(capture, clipboard, history, palettes, placement, () => _tray);
        _magnifier = new MagnifierController(capture, settings, clipboard, placement);
        _ruler = new RulerController(clipboard, () => _tray);
        _ocr = new OcrController(capture, clipboard, placement, this, () => _tray);
        _screenshot = new ScreenshotController(capture, settings, clipboard, placement, this, () => _tray);
        // The shortcuts are suspended while a pick or an OCR selection runs; see ActivateTool.
        _colorPicker.SessionEnded += (_, _) => _hotkeys.ResumeAll();
        _ocr.SessionEnded += (_, _) => _hotkeys.ResumeAll();

        _mainViewModel = new MainViewModel(settings, this, hotkeys, history, clipboard);
        _mainWindow = new MainWindow(_mainViewModel, settings, placement, this);
        // Tool windows take it as their owner; see ToolWindows.OwnByMainWindow.
        Application.Current.MainWindow = _mainWindow;

        _settings.SettingsChanged += (_, _) => ApplySettings();
        _hotkeys.HotkeyPressed += OnHotkeyPressed;
    }

    public bool IsMainWindowVisible => _mainWindow.IsVisible;

    /// <summary>Registers the shortcuts and, unless the app starts hidden in the tray, shows the main window.</summary>
    public void Start(bool showMainWindow)
    {
        ApplySettings();
        if (showMainWindow)
        {
            ShowMainWindow();
        }
    }

    public void ShowMainWindow()
    {
        _mainWindow.Show();
        if (_mainWindow.WindowState == WindowState.Minimized)
        {
            _mainWindow.WindowState = WindowState.Normal;
        }

        _mainWindow.Activate();
    }

    public void HideMainWindow()
    {
        if (!_mainWindow.IsVisible)
        {
            return;
        }

        _mainWindow.SavePosition();
        _mainWindow.Hide();
        if (!_startingTool && !_settings.Current.TrayHintShown)
        {
            _tray.ShowNotification("ZenvaZa is still running", "It stays here in the notification area. Double-click the icon to open it again.");
            _settings.Update(s => s.TrayHintShown = true);
        }
    }

    public void ToggleMainWindow()
    {
        if (IsMainWindowVisible)
        {
            HideMainWindow();
        }
        else
        {
            ShowMainWindow();
        }
    }

    /// <summary>One Settings window at a time; its view model lives as long as the window.</summary>
    public void OpenSettings()
    {
        if (_settingsWindow is null)
        {
            var viewModel = new SettingsViewModel(_settings, _hotkeys, _startup, _diagnostics, _clipboard);
            _settingsWindow = new SettingsWindow(viewModel, _placement);
            _settingsWindow.Closed += (_, _) =>
            {
                viewModel.Dispose();
                _settingsWindow = null;
            };
            _settingsWindow.Show();
        }

        _settingsWindow.BringToFront();
    }

    /// <summary>One Palettes window at a time; its view model lives as long as the window.</summary>
    public void OpenPalettes()
    {
        if (_palettesWindow is null)
        {
            var viewModel = new PalettesViewModel(_palettes, _clipboard);
            _palettesWindow = new PalettesWindow(viewModel, _placement);
            _palettesWindow.Closed += (_, _) =>
            {
                viewModel.Dispose();
                _palettesWindow = null;
            };
            _palettesWindow.Show();
        }

        _palettesWindow.BringToFront();
    }

    /// <summary>Runs a tool by its ToolCatalog id, which is also its shortcut's action id.</summary>
    public void ActivateTool(string toolId)
    {
        _startingTool = true;
        try
        {
            switch (toolId)
            {
                case "color-picker":
                    // The shortcuts rest while the overlay owns the keyboard; SessionEnded resumes
                    // them, and so does a start that failed before any overlay opened.
                    _hotkeys.SuspendAll();
                    _colorPicker.Start();
                    if (!_colorPicker.IsPicking) _hotkeys.ResumeAll();
                    break;
                case "magnifier":
                    _magnifier.Toggle();
                    break;
                case "screenshot":
                    _screenshot.Start();
                    break;
                case "ruler":
                    _ruler.Toggle();
                    break;
                case "ocr":
                    _hotkeys.SuspendAll();
                    _ocr.Start();
                    if (!_ocr.IsActive) _hotkeys.ResumeAll();
                    break;
            }
        }
        finally
        {
            _startingTool = false;
        }
    }

    public void Exit()
    {
        _mainWindow.SavePosition();
        _colorPicker.Dispose();
        _magnifier.Dispose();
        _ruler.Dispose();
        _ocr.Dispose();
        _screenshot.Dispose();
        _palettesWindow?.Close();
        _settingsWindow?.Close();
        _mainViewModel.Dispose();
        _hotkeys.Dispose();
        _tray.Dispose();
        _mainWindow.Exiting = true;
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Registers every action's shortcut from the current settings; an unchanged shortcut stays
    /// registered as it is.
    /// </summary>
    private void ApplySettings()
    {
        foreach (var actionId in HotkeyActions.Defaults.Keys)
        {
            _hotkeys.Register(actionId, _settings.Current.GetHotkey(actionId));
        }

        _colorPicker.ShowMagnifiedLoupe = _settings.Current.PixelGridEnabled;
    }

    private void OnHotkeyPressed(object? sender, HotkeyPressedEventArgs e)
    {
        if (e.ActionId == HotkeyActions.ToggleMainWindow)
        {
            ToggleMainWindow();
        }
        else
        {
            ActivateTool(e.ActionId);
        }
    }
}
