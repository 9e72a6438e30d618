using ZenvaZa.Core.Tools;

namespace ZenvaZa.Core.Hotkeys;

/// <summary>
/// The actions a global shortcut can run: showing or hiding the main window, and one per tool,
/// under the tool's id.
/// </summary>
public static class HotkeyActions
{
    public const string ToggleMainWindow = "toggle-main-window";

    public static IReadOnlyDictionary<string, string> Defaults { get; } = new Dictionary<string, string>
    {
        [ToggleMainWindow] = "Ctrl+Alt+Z",
        ["color-picker"] = "Ctrl+Alt+C",
        ["magnifier"] = "Ctrl+Alt+M",
        ["screenshot"] = "Ctrl+Alt+S",
        ["ruler"] = "Ctrl+Alt+R",
        ["ocr"] = "Ctrl+Alt+O"
    };

    /// <summary>An unknown action gets an invalid gesture, which is never registered.</summary>
    public static HotkeyGesture DefaultGesture(string actionId) =>
        Defaults.TryGetValue(actionId, out var text) && HotkeyGesture.TryParse(text, out var gesture) ? gesture : default;

    /// <summary>The action's name in the shortcuts table and diagnostics.</summary>
    public static string DisplayName(string actionId) =>
        actionId == ToggleMainWindow ? "Show or hide ZenvaZa" : ToolCatalog.All.FirstOrDefault(t => t.Id == actionId)?.Name ?? actionId;
}
