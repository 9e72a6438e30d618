/*
 * Backs the settings screen. Each property reads the settings service's current settings, and each
 * setter or command sends its change through Update or Reset. The service's SettingsChanged event,
 * not the setters, raises PropertyChanged and rebuilds the shortcut rows, so changes made
 * elsewhere show up here too. Start with Windows goes to the startup service instead. The shortcut
 * rows combine the saved gestures with the hotkey service's registration status. Save, startup and
 * clipboard failures appear in StatusMessage with StatusIsError set. Dispose must be called to
 * unhook the three service events.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Mvvm;
using ZenvaZa.Core.Screenshots;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// The settings screen. Every value is read from and written straight to the settings service,
/// so nothing here can drift from settings.json; a change that could not be saved is reported in
/// the status line.
/// </summary>
public sealed class SettingsViewModel : ObservableObject, IDisposable
{
    private readonly ISettingsService _settings;
    private readonly IHotkeyService _hotkeys;
    private readonly IStartupService _startup;
    private readonly IDiagnosticsProvider _diagnostics;
    private readonly IClipboardService _clipboard;
    private string _statusMessage = string.Empty;
    private bool _statusIsError;

    public SettingsViewModel(ISettingsService settings, IHotkeyService hotkeys, IStartupService startup,
        IDiagnosticsProvider diagnostics, IClipboardService clipboard)
    {
        _settings = settings;
        _hotkeys = hotkeys;
        _startup = startup;
        _diagnostics = diagnostics;
        _clipboard = clipboard;

        ChooseScreenshotFolderCommand = new RelayCommand(ChooseScreenshotFolder);
        // Setting the folder to null makes ResolveDirectory fall back to the app folder under My
        // Pictures. The command is enabled only while a custom folder is stored, and
        // OnSettingsChanged asks the UI to check that again.
        DefaultScreenshotFolderCommand = new RelayCommand(() => Save(s => s.ScreenshotDirectory = null), () => _settings.Current.ScreenshotDirectory is not null);
        ResetCommand = new RelayCommand(Reset);
        CopyDiagnosticsCommand = new RelayCommand(CopyDiagnostics);

        // Dispose removes these, since the services outlive the window.
        _settings.SettingsChanged += OnSettingsChanged;
        _hotkeys.StatusChanged += OnHotkeyStatusChanged;
        _startup.StateChanged += OnStartupStateChanged;
        RebuildShortcuts();
    }

    /// <summary>The folder chooser; returns the chosen folder, or null when cancelled.</summary>
    public Func<string?>? ChooseFolder { get; set; }

    public bool StartWithWindows
    {
        get => _startup.IsEnabled;
        set
        {
            // The getter asks the startup service on every read, so the box shows what is in
            // effect, not what was requested.
            var result = _startup.SetEnabled(value);
            if (!result.Success)
            {
                SetStatus(result.Error ?? "The startup setting could not be changed.", isError: true);
            }

            // Raised either way, so a refused change snaps the check box back.
            OnPropertyChanged();
        }
    }

    public bool StartHiddenOnLogin
    {
        get => _settings.Current.StartHiddenOnLogin;
        // No PropertyChanged is raised here; the notification comes from OnSettingsChanged once
        // the service raises SettingsChanged.
        set => Save(s => s.StartHiddenOnLogin = value);
    }

    /// <summary>
    /// The choices 1 to MaxRecentColorsLimit match the range that both the setter and
    /// SettingsService.Load clamp to.
    /// </summary>
    public IReadOnlyList<int> RecentColorCounts { get; } = Enumerable.Range(1, AppSettings.MaxRecentColorsLimit).ToList();

    public int MaxRecentColors
    {
        get => _settings.Current.MaxRecentColors;
        // A value out of range is clamped before saving; for example, 0 becomes 1.
        set => Save(s => s.MaxRecentColors = Math.Clamp(value, 1, AppSettings.MaxRecentColorsLimit));
    }

    /// <summary>
    /// This is computed on each read: a null or blank stored folder resolves to the app folder
    /// under My Pictures.
    /// </summary>
    public string ScreenshotFolder => ScreenshotFiles.ResolveDirectory(_settings.Current);

    public ObservableCollection<ShortcutRow> Shortcuts { get; } = new();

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

    public ICommand ChooseScreenshotFolderCommand { get; }

    public ICommand DefaultScreenshotFolderCommand { get; }

    public ICommand ResetCommand { get; }

    public ICommand CopyDiagnosticsCommand { get; }

    public void Dispose()
    {
        _settings.SettingsChanged -= OnSettingsChanged;
        _hotkeys.StatusChanged -= OnHotkeyStatusChanged;
        _startup.StateChanged -= OnStartupStateChanged;
    }

    /// <summary>
    /// The service keeps the change for this session even when writing fails; only that failure is
    /// reported here.
    /// </summary>
    private void Save(Action<AppSettings> change) => ReportSave(_settings.Update(change));

    /// <returns>Whether the settings were saved; a failure is shown in the status line.</returns>
    private bool ReportSave(bool saved)
    {
        if (!saved)
        {
            SetStatus("Could not save the settings: " + _settings.LastSaveError, isError: true);
        }

        return saved;
    }

    private void ChooseScreenshotFolder()
    {
        // Nothing happens when no chooser is assigned or when the user cancels.
        if (ChooseFolder?.Invoke() is { } folder)
        {
            Save(s => s.ScreenshotDirectory = folder);
        }
    }

    private void Reset()
    {
        // A failed reset already shows the save error through ReportSave, so only success adds its
        // own message.
        if (ReportSave(_settings.Reset()))
        {
            SetStatus("Settings are back to their defaults.", isError: false);
        }
    }

    private void CopyDiagnostics()
    {
        if (_clipboard.TrySetText(_diagnostics.Capture().ToText(), out var error))
        {
            SetStatus("Diagnostics copied to the clipboard.", isError: false);
        }
        else
        {
            SetStatus(error, isError: true);
        }
    }

    /// <summary>One row per shortcut action, with the registration's message when it failed.</summary>
    private void RebuildShortcuts()
    {
        // The rows are rebuilt from scratch, so each call reflects the latest settings and
        // registration status.
        Shortcuts.Clear();
        foreach (var actionId in HotkeyActions.Defaults.Keys)
        {
            // The note stays empty when the action has no status entry or registered without
            // error.
            var note = _hotkeys.Status.TryGetValue(actionId, out var result) && !result.IsSuccess ? result.Message : string.Empty;
            Shortcuts.Add(new ShortcutRow(actionId, HotkeyActions.DisplayName(actionId), _settings.Current.GetHotkey(actionId).ToString(), note));
        }
    }

    private void SetStatus(string message, bool isError)
    {
        StatusMessage = message;
        StatusIsError = isError;
    }

    private void OnSettingsChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(StartHiddenOnLogin));
        OnPropertyChanged(nameof(MaxRecentColors));
        OnPropertyChanged(nameof(ScreenshotFolder));
        ((RelayCommand)DefaultScreenshotFolderCommand).RaiseCanExecuteChanged();
        RebuildShortcuts();
    }

    private void OnHotkeyStatusChanged(object? sender, EventArgs e) => RebuildShortcuts();

    private void OnStartupStateChanged(object? sender, EventArgs e) => OnPropertyChanged(nameof(StartWithWindows));
}
