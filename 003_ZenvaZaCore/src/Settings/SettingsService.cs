using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Storage;

namespace ZenvaZa.Core.Settings;

/// <summary>
/// settings.json through JsonFileStore. Values a hand edit or an older version left out of range
/// are brought back on load, and each such change is listed in LastLoadResult.Adjustments.
/// </summary>
public sealed class SettingsService : ISettingsService
{
    public SettingsService(string path)
    {
        FilePath = path;
    }

    public event EventHandler? SettingsChanged;

    public AppSettings Current { get; private set; } = AppSettings.CreateDefault();

    public string FilePath { get; }

    public SettingsLoadResult LastLoadResult { get; private set; } =
        new(SettingsLoadStatus.CreatedDefaults, null, null, Array.Empty<string>());

    public string? LastSaveError { get; private set; }

    public SettingsLoadResult Load()
    {
        var load = JsonFileStore.Load(FilePath, AppSettings.CreateDefault);
        var settings = load.Value;
        var adjustments = new List<string>();

        if (settings.MaxRecentColors is < 1 or > AppSettings.MaxRecentColorsLimit)
        {
            var fixedValue = Math.Clamp(settings.MaxRecentColors, 1, AppSettings.MaxRecentColorsLimit);
            adjustments.Add($"MaxRecentColors {settings.MaxRecentColors} changed to {fixedValue}.");
            settings.MaxRecentColors = fixedValue;
        }

        if (!AppSettings.AllowedMagnifierZooms.Contains(settings.DefaultMagnifierZoom))
        {
            adjustments.Add($"DefaultMagnifierZoom {settings.DefaultMagnifierZoom} changed to 8.");
            settings.DefaultMagnifierZoom = 8;
        }

        // A file whose "hotkeys" is null or lacks entries gets each missing shortcut's default.
        settings.Hotkeys ??= new Dictionary<string, string>();
        foreach (var (actionId, gesture) in HotkeyActions.Defaults)
        {
            if (!settings.Hotkeys.TryGetValue(actionId, out var text) || !HotkeyGesture.TryParse(text, out _))
            {
                adjustments.Add($"Shortcut for {actionId} \"{text}\" changed to {gesture}.");
                settings.Hotkeys[actionId] = gesture;
            }
        }

        Current = settings;
        LastLoadResult = new SettingsLoadResult(load.Status, load.BackupPath, load.Error, adjustments);
        return LastLoadResult;
    }

    /// <summary>
    /// The change takes effect for this session even when the file cannot be written; the
    /// result says whether it was saved.
    /// </summary>
    public bool Update(Action<AppSettings> mutate)
    {
        var next = Current.Clone();
        mutate(next);
        return Apply(next);
    }

    public bool Reset() => Apply(AppSettings.CreateDefault());

    private bool Apply(AppSettings next)
    {
        var saved = JsonFileStore.TrySave(FilePath, next, out var error);
        LastSaveError = error;
        Current = next;
        SettingsChanged?.Invoke(this, EventArgs.Empty);
        return saved;
    }
}
