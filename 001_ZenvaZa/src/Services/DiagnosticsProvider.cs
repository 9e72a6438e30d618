using System.Reflection;
using System.Runtime.InteropServices;
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;
using ZenvaZa.Native;

namespace ZenvaZa.Services;

/// <summary>
/// What a bug report needs to know about this machine and this run: versions, the settings file
/// and how it loaded, the monitors in physical pixels and each shortcut's registration.
/// </summary>
internal sealed class DiagnosticsProvider : IDiagnosticsProvider
{
    private readonly ISettingsService _settings;
    private readonly IHotkeyService _hotkeys;

    public DiagnosticsProvider(ISettingsService settings, IHotkeyService hotkeys)
    {
        _settings = settings;
        _hotkeys = hotkeys;
    }

    public DiagnosticsSnapshot Capture()
    {
        var load = _settings.LastLoadResult;
        var monitors = MonitorHelper.GetMonitors()
            .Select(m => $"{m.Bounds.Width} × {m.Bounds.Height} at {m.Bounds.X}, {m.Bounds.Y} (work area {m.WorkArea.Width} × {m.WorkArea.Height})")
            .ToList();
        var shortcuts = HotkeyActions.Defaults.Keys
            .Select(id => $"{HotkeyActions.DisplayName(id)}: {_settings.Current.GetHotkey(id)} [{(_hotkeys.Status.TryGetValue(id, out var r) ? r.Status.ToString() : "not registered")}]")
            .ToList();
        return new DiagnosticsSnapshot(
            Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown",
            RuntimeInformation.FrameworkDescription,
            RuntimeInformation.OSDescription,
            RuntimeInformation.ProcessArchitecture.ToString(),
            _settings.FilePath,
            load.Adjustments.Count == 0 ? load.Status.ToString() : $"{load.Status}, {load.Adjustments.Count} values adjusted",
            monitors,
            shortcuts);
    }
}
