/*
 * Test doubles for the Core tests: a disposable temporary folder, a clipboard that records the
 * last text, and shell and hotkey services that do nothing and always succeed.
 */
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Shell;

namespace ZenvaZa.Core.Tests;

/// <summary>A temporary folder, deleted with everything in it when the test ends.</summary>
internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// Each instance gets a new, uniquely named folder under the system temp path, prefixed
    /// "zenvaza-".
    /// </summary>
    public string Path { get; } = Directory.CreateTempSubdirectory("zenvaza-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}

internal sealed class FakeClipboard : IClipboardService
{
    public string? Text { get; private set; }

    public bool TrySetText(string text, out string error)
    {
        error = string.Empty;
        // Only the text is kept, so tests can assert what was copied; images are accepted and
        // discarded.
        Text = text;
        return true;
    }

    public bool TrySetImage(byte[] bgra, int width, int height, out string error)
    {
        error = string.Empty;
        return true;
    }
}

internal sealed class FakeShell : IShellController
{
    public bool IsMainWindowVisible => true;
    public void ShowMainWindow() { }
    public void HideMainWindow() { }
    public void ToggleMainWindow() { }
    public void OpenSettings() { }
    public void OpenPalettes() { }
    public void ActivateTool(string toolId) { }
    public void Exit() { }
}

internal sealed class FakeHotkeys : IHotkeyService
{
    /// <summary>
    /// The empty add and remove accessors drop every subscription, so these events never fire, yet
    /// view models can still subscribe and unsubscribe.
    /// </summary>
    public event EventHandler<HotkeyPressedEventArgs>? HotkeyPressed { add { } remove { } }
    public event EventHandler? StatusChanged { add { } remove { } }
    /// <summary>
    /// An empty status table means no shortcut row ever carries a failure note.
    /// </summary>
    public IReadOnlyDictionary<string, HotkeyRegistrationResult> Status { get; } = new Dictionary<string, HotkeyRegistrationResult>();
    public HotkeyRegistrationResult Register(string actionId, HotkeyGesture gesture) => HotkeyRegistrationResult.Success(actionId, gesture);
    public void Unregister(string actionId) { }
    public void SuspendAll() { }
    public void ResumeAll() { }
    public void UnregisterAll() { }
}
