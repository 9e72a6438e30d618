/*
 * Runs an on-screen ruler overlay across all monitors: a drag draws a rectangle, handles resize
 * it, arrow keys nudge it, and Enter, C or the overlay's "label" action copies its measurements to
 * the clipboard. Toggle opens or closes the overlay, and Close drops the session and selection
 * together. After a successful copy, a "✓ Copied" line is shown in the label until the one-shot
 * timer clears it 1.6 s later.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Logging;
using ZenvaZa.Core.Ruler;
using ZenvaZa.Core.Shell;
using ZenvaZa.Native;
using ZenvaZa.Views;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;

namespace ZenvaZa.Services;

internal sealed class RulerController : IDisposable
{
    /// <summary>
    /// Also the Shift nudge step, so Shift+arrow moves 10 px.
    /// </summary>
    private const int HandleRadius = 10;

    private readonly IClipboardService _clipboard;
    private readonly Func<ITrayService?> _tray;
    private SelectionOverlaySession? _session;
    private RectSelection? _selection;
    private bool _flashCopied;
    private readonly DispatcherTimer _flashTimer = new() { Interval = TimeSpan.FromMilliseconds(1600) };

    public RulerController(IClipboardService clipboard, Func<ITrayService?> tray)
    {
        _clipboard = clipboard;
        _tray = tray;
        // The tick stops the timer, so it fires once per copy.
        _flashTimer.Tick += (_, _) =>
        {
            _flashTimer.Stop();
            _flashCopied = false;
            Render();
        };
    }

    public bool IsActive => _session is { IsOpen: true };

    public void Toggle()
    {
        if (IsActive)
            Close();
        else
            Start();
    }

    /// <summary>
    /// Can run when already closed; resetting the flash keeps a later session from opening with the
    /// copied line.
    /// </summary>
    public void Close()
    {
        _flashTimer.Stop();
        _flashCopied = false;
        _session?.Dispose();
        _session = null;
        _selection = null;
    }

    public void Dispose() => Close();

    private void Start()
    {
        var monitors = MonitorHelper.GetMonitors();
        // Checked before any overlay is built, so nothing needs tearing down.
        if (monitors.Count == 0)
        {
            _tray.Invoke()?.ShowNotification("Screen Ruler", "No monitors were reported by Windows.");
            return;
        }
        try
        {
            _session = new SelectionOverlaySession(monitors,
                "Drag to measure   |   drag handles to resize, drag inside to move   |   arrows nudge (Shift = 10 px)   |   Enter copies   |   Esc closes", Array.Empty<OverlayAction>());
            // Bounds come from the session's virtual area; the ruler takes no snapshot.
            _selection = new RectSelection(_session.VirtualBounds);
            _session.PointerDown += OnDown;
            _session.PointerMove += OnMove;
            _session.PointerUp += OnUp;
            _session.KeyPressed += OnKey;
            _session.Cancelled += Close;
            // An action with id "label" copies like Enter; other ids are ignored.
            _session.ActionRequested += (id, _) =>
            {
                if (id == "label")
                    Copy();
            };
            _session.Show();
            Render();
        }
        catch (Exception ex)
        {
            FileLog.Error("Could not start the Screen Ruler overlays.", ex);
            Close();
            _tray.Invoke()?.ShowNotification("Screen Ruler", "Screen Ruler could not start. Please try again.");
        }
    }

    private void OnDown()
    {
        if (_session is null || _selection is null) return;
        var point = _session.Cursor;
        var handle = _selection.HitTest(point, HandleRadius);
        // A press on a handle of an existing rectangle adjusts it; anywhere else starts a new one.
        if (_selection.HasSelection && handle != SelectionHandle.None)
            _selection.BeginAdjust(handle, point);
        else
            _selection.BeginDraw(point);
        Render();
    }

    private void OnMove()
    {
        if (_session is null || _selection is null) return;
        var point = _session.Cursor;
        if (_selection.Mode != SelectionMode.None)
        {
            _selection.Update(point);
        }
        else
        {
            // While idle, the pointer shape follows whatever handle is under it.
            _session.SetCursor(SelectionOverlaySession.CursorFor(_selection.HitTest(point, HandleRadius)));
        }
        Render();
    }

    private void OnUp()
    {
        if (_session is null || _selection is null || _selection.Mode == SelectionMode.None) return;
        _selection.Update(_session.Cursor);
        _selection.End();
        Render();
    }

    private void OnKey(Key key, ModifierKeys modifiers)
    {
        if (_selection is null) return;
        // Shift gives 10 px steps, otherwise 1: Shift+Left calls Nudge(-10, 0).
        var delta = modifiers.HasFlag(ModifierKeys.Shift) ? HandleRadius : 1;
        switch (key)
        {
            case Key.Escape:
                Close();
                return;
            case Key.Enter:
            // C copies like Enter.
            case Key.C:
                Copy();
                return;
            case Key.Left:
                _selection.Nudge(-delta, 0);
                break;
            case Key.Right:
                _selection.Nudge(delta, 0);
                break;
            case Key.Up:
                _selection.Nudge(0, -delta);
                break;
            case Key.Down:
                _selection.Nudge(0, delta);
                break;
            default:
                // Unhandled keys return without a re-render.
                return;
        }
        Render();
    }

    private void Copy()
    {
        // With no rectangle there is nothing to copy.
        if (_selection?.Current is not { } rect)
            return;
        if (_clipboard.TrySetText(RulerText.ToClipboard(rect), out var error))
        {
            _flashCopied = true;
            // Stopping before starting restarts the interval, so the flash lasts 1.6 s after the
            // latest copy.
            _flashTimer.Stop();
            _flashTimer.Start();
        }
        else
        {
            FileLog.Warn("Ruler copy failed: " + error);
            // A null error falls back to a generic message.
            _tray.Invoke()?.ShowNotification("Screen Ruler", error ?? "Could not copy to the clipboard.");
        }
        Render();
    }

    private void Render()
    {
        if (_session is null || _selection is null) return;
        // Size line, position line and, during the flash, the copied line; null when no rectangle
        // exists.
        var size = _selection.Current is { } rect
            ? $"{RulerText.Size(rect)}\n{RulerText.Position(rect)}   (screen pixels){(_flashCopied ? "\n✓ Copied" : string.Empty)}"
            : null;
        _session.Render(_selection.Current, _selection.HasSelection, false, size, "Copy  (Enter)");
    }
}
