/*
 * Backs the launcher window: tool tiles built from ToolCatalog, a recent-colors rail mirrored from
 * the color history, pin state, a hotkey warning and short-lived status messages. The constructor
 * subscribes to settings, hotkey and history events, and Dispose unhooks them along with the
 * status timer. IsPinned stores AlwaysOnTop in settings and gets its change notification from
 * SettingsChanged, not from its setter. Status messages clear themselves after a timer whose
 * callback is posted back to the synchronization context captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Mvvm;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;
using ZenvaZa.Core.Tools;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// The launcher window: brand, a tool grid and a slim recent-colors rail.
/// </summary>
public sealed class MainViewModel : ObservableObject, IDisposable
{
    private readonly ISettingsService _settings;
    private readonly IShellController _shell;
    private readonly IHotkeyService _hotkeys;
    private readonly ColorHistoryService _history;
    private readonly IClipboardService _clipboard;
    /// <summary>
    /// Captured when the object is constructed; when that happens on the UI thread, timer callbacks
    /// are posted there, and with no context they run inline on the timer's thread.
    /// </summary>
    private readonly SynchronizationContext? _sync = SynchronizationContext.Current;
    /// <summary>
    /// At most one timer is kept; each new status disposes the previous one before starting
    /// another.
    /// </summary>
    private Timer? _statusTimer;
    private string _statusMessage = string.Empty;
    private bool _statusIsError;
    /// <summary>
    /// Set by Dispose; Post checks it so a clear that fires after disposal does nothing.
    /// </summary>
    private bool _disposed;

    public MainViewModel(
        ISettingsService settings,
        IShellController shell,
        IHotkeyService hotkeys,
        ColorHistoryService history,
        IClipboardService clipboard)
    {
        _settings = settings;
        _shell = shell;
        _hotkeys = hotkeys;
        _history = history;
        _clipboard = clipboard;

        // Each tile gets the current settings and the shell's ActivateTool callback;
        // OnSettingsChanged passes later settings to every tile through Refresh.
        Tools = ToolCatalog.All
            .Select(t => new ToolItemViewModel(t, settings.Current, shell.ActivateTool))
            .ToList();

        TogglePinCommand = new RelayCommand(() => IsPinned = !IsPinned);
        OpenSettingsCommand = new RelayCommand(shell.OpenSettings);
        OpenPalettesCommand = new RelayCommand(shell.OpenPalettes);
        HideCommand = new RelayCommand(shell.HideMainWindow);
        ExitCommand = new RelayCommand(shell.Exit);
        // RecentColors is not touched here; the rail is rebuilt only from OnHistoryChanged.
        ClearRecentColorsCommand = new RelayCommand(() => _history.Clear());

        _settings.SettingsChanged += OnSettingsChanged;
        _hotkeys.StatusChanged += OnHotkeyStatusChanged;
        _history.Changed += OnHistoryChanged;

        // Fills the rail from the existing history before any Changed event arrives.
        RebuildRecentColors();
    }

    public string AppName => "Briladex";

    public string AppSubtitle => "Desktop";

    public IReadOnlyList<ToolItemViewModel> Tools { get; }

    public ObservableCollection<RecentColorViewModel> RecentColors { get; } = new();

    public bool HasRecentColors => RecentColors.Count > 0;

    public string RecentColorsEmptyText => "Colors you pick will appear here.";

    public bool IsPinned
    {
        get => _settings.Current.AlwaysOnTop;
        set
        {
            // Settings are written only on a real change, and the setter raises no notification
            // itself; IsPinned and PinToolTip are raised from OnSettingsChanged.
            if (value != _settings.Current.AlwaysOnTop)
            {
                _settings.Update(s => s.AlwaysOnTop = value);
            }
        }
    }

    public string PinToolTip => IsPinned ? "Unpin window (stop keeping it on top)" : "Pin window (keep it on top)";

    public bool HasShortcutWarning => ShortcutWarning is not null;

    /// <summary>
    /// Returns the message only when the toggle action has a status entry that is not successful; a
    /// missing entry gives null, which hides the warning.
    /// </summary>
    public string? ShortcutWarning
    {
        get
        {
            // Only the window toggle is flagged here.
            return _hotkeys.Status.TryGetValue(HotkeyActions.ToggleMainWindow, out var result) && !result.IsSuccess
                ? result.Message
                : null;
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set
        {
            // HasStatus is raised only when the message text actually changed.
            if (SetProperty(ref _statusMessage, value))
            {
                OnPropertyChanged(nameof(HasStatus));
            }
        }
    }

    public bool HasStatus => _statusMessage.Length > 0;

    public bool StatusIsError
    {
        get => _statusIsError;
        private set => SetProperty(ref _statusIsError, value);
    }

    public ICommand TogglePinCommand { get; }

    public ICommand OpenSettingsCommand { get; }

    public ICommand OpenPalettesCommand { get; }

    public ICommand HideCommand { get; }

    public ICommand ExitCommand { get; }

    public ICommand ClearRecentColorsCommand { get; }

    public void Dispose()
    {
        // The flag makes repeated Dispose calls harmless and lets Post skip work afterwards.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _settings.SettingsChanged -= OnSettingsChanged;
        _hotkeys.StatusChanged -= OnHotkeyStatusChanged;
        _history.Changed -= OnHistoryChanged;
        // Disposing the timer cancels a pending clear; a callback that has already started is
        // stopped by Post's _disposed check.
        _statusTimer?.Dispose();
    }

    /// <summary>
    /// Passed as the copy callback of every RecentColorViewModel, so any rail item reports through
    /// the same status line.
    /// </summary>
    private void CopyColor(string hex)
    {
        if (_clipboard.TrySetText(hex, out var error))
        {
            ShowStatus("Copied " + hex, isError: false);
        }
        else
        {
            ShowStatus(error ?? "Could not copy to the clipboard.", isError: true);
        }
    }

    private void ShowStatus(string message, bool isError)
    {
        StatusMessage = message;
        StatusIsError = isError;

        // Replacing the timer restarts the countdown; with two statuses one second apart, the
        // first timer is discarded and the text clears 2800 ms after the second.
        _statusTimer?.Dispose();
        _statusTimer = new Timer(_ => Post(() =>
        {
            StatusMessage = string.Empty;
            StatusIsError = false;
        }), null, dueTime: 2800, period: Timeout.Infinite);
    }

    private void Post(Action action)
    {
        if (_disposed)
        {
            return;
        }

        if (_sync is null)
        {
            action();
        }
        else
        {
            // Post queues the action asynchronously on the captured context rather than running it
            // on the timer thread.
            _sync.Post(_ => action(), null);
        }
    }

    private void RebuildRecentColors()
    {
        RecentColors.Clear();
        foreach (var color in _history.Items)
        {
            // Items are recreated on each history change, and each one's remove callback deletes
            // its hex from the history.
            RecentColors.Add(new RecentColorViewModel(color.Hex, CopyColor, hex => _history.Remove(hex)));
        }

        OnPropertyChanged(nameof(HasRecentColors));
    }

    private void OnHistoryChanged(object? sender, EventArgs e) => RebuildRecentColors();

    private void OnSettingsChanged(object? sender, EventArgs e)
    {
        // PinToolTip is derived from IsPinned, so both are raised together.
        OnPropertyChanged(nameof(IsPinned));
        OnPropertyChanged(nameof(PinToolTip));
        foreach (var tool in Tools)
        {
            // Each tile re-reads the new settings, because tiles keep whatever settings they were
            // last given.
            tool.Refresh(_settings.Current);
        }
    }

    private void OnHotkeyStatusChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(ShortcutWarning));
        OnPropertyChanged(nameof(HasShortcutWarning));
    }
}
