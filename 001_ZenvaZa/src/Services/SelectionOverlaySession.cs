using System.Windows.Input;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Ruler;
using ZenvaZa.Native;
using ZenvaZa.Views;

namespace ZenvaZa.Services;

/// <summary>
/// One selection overlay spread over every monitor: a SelectionOverlayWindow each, drawn alike and
/// relaying their input as one. Like the colour picker, it cancels itself once none of its windows
/// is active any more, so switching away with Alt+Tab cannot leave a dead overlay behind.
/// </summary>
internal sealed class SelectionOverlaySession : IDisposable
{
    private readonly List<SelectionOverlayWindow> _windows = new();

    public SelectionOverlaySession(IReadOnlyList<MonitorInfo> monitors, string hint, IReadOnlyList<OverlayAction> actions)
    {
        foreach (var monitor in monitors)
        {
            var window = new SelectionOverlayWindow(monitor.Bounds);
            window.SetHint(hint, actions);
            window.PointerDown += () => PointerDown?.Invoke();
            window.PointerMove += () => PointerMove?.Invoke();
            window.PointerUp += () => PointerUp?.Invoke();
            window.KeyPressed += (key, modifiers) => KeyPressed?.Invoke(key, modifiers);
            window.Cancelled += () => Cancelled?.Invoke();
            window.ActionRequested += id => ActionRequested?.Invoke(id, window);
            window.DeactivatedCheck += OnDeactivatedCheck;
            _windows.Add(window);
        }

        var left = monitors.Min(m => m.Bounds.X);
        var top = monitors.Min(m => m.Bounds.Y);
        VirtualBounds = new PixelRect(left, top,
            monitors.Max(m => m.Bounds.X + m.Bounds.Width) - left,
            monitors.Max(m => m.Bounds.Y + m.Bounds.Height) - top);
    }

    public event Action? PointerDown;
    public event Action? PointerMove;
    public event Action? PointerUp;
    public event Action? Cancelled;
    public event Action<Key, ModifierKeys>? KeyPressed;

    /// <summary>A button's id, and the window whose button it was.</summary>
    public event Action<string, SelectionOverlayWindow>? ActionRequested;

    public bool IsOpen { get; private set; }

    public PixelPoint Cursor => MonitorHelper.GetCursor();

    /// <summary>The union of the monitors, in physical pixels.</summary>
    public PixelRect VirtualBounds { get; }

    public void Show()
    {
        IsOpen = true;
        foreach (var window in _windows)
        {
            window.Show();
        }

        // Keys go to the overlay under the pointer from the start.
        var cursor = Cursor;
        (_windows.FirstOrDefault(w => w.Bounds.Contains(cursor)) ?? _windows.FirstOrDefault())?.Activate();
    }

    public void Render(PixelRect? selection, bool showHandles, bool dim, string? labelText, string? labelButtonText = null)
    {
        foreach (var window in _windows)
        {
            window.Render(selection, showHandles, dim, labelText, labelButtonText);
        }
    }

    public void SetCursor(Cursor cursor)
    {
        foreach (var window in _windows)
        {
            window.Cursor = cursor;
        }
    }

    public static Cursor CursorFor(SelectionHandle handle) => handle switch
    {
        SelectionHandle.TopLeft or SelectionHandle.BottomRight => Cursors.SizeNWSE,
        SelectionHandle.TopRight or SelectionHandle.BottomLeft => Cursors.SizeNESW,
        SelectionHandle.Top or SelectionHandle.Bottom => Cursors.SizeNS,
        SelectionHandle.Left or SelectionHandle.Right => Cursors.SizeWE,
        SelectionHandle.Body => Cursors.SizeAll,
        _ => Cursors.Cross
    };

    public void Dispose()
    {
        IsOpen = false;
        foreach (var window in _windows)
        {
            window.DeactivatedCheck -= OnDeactivatedCheck;
            window.Close();
        }

        _windows.Clear();
    }

    private void OnDeactivatedCheck()
    {
        if (IsOpen && !_windows.Any(w => w.IsActive))
        {
            Cancelled?.Invoke();
        }
    }
}
