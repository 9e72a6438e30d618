using System.Windows;
using System.Windows.Interop;
using ZenvaZa.Core.Layout;
using ZenvaZa.Native;

namespace ZenvaZa.Services;

/// <summary>
/// Places tool windows on the monitor under the cursor, inside its work area. Sizes come in DIPs
/// and are scaled by that monitor's DPI, because the window is moved in physical pixels.
/// </summary>
internal sealed class WindowPlacementService
{
    private const int MarginDips = 12;

    public void CenterOnCursorMonitor(Window window, Size size) =>
        Place(window, size, (work, width, height, _) => (work.X + (work.Width - width) / 2, work.Y + (work.Height - height) / 2));

    public void PlaceBottomLeft(Window window, Size size) =>
        Place(window, size, (work, _, height, margin) => (work.X + margin, work.Y + work.Height - height - margin));

    /// <summary>The window's screen rectangle in physical pixels; null before it has a handle.</summary>
    public PixelRect? GetPixelRect(Window window)
    {
        var handle = new WindowInteropHelper(window).Handle;
        return handle != IntPtr.Zero && NativeMethods.GetWindowRect(handle, out var r)
            ? new PixelRect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top)
            : null;
    }

    private static void Place(Window window, Size size, Func<PixelRect, int, int, int, (int X, int Y)> position)
    {
        var handle = new WindowInteropHelper(window).EnsureHandle();
        if (MonitorHelper.GetCursorMonitor() is not { } monitor)
        {
            return;
        }

        var scale = NativeMethods.GetDpiForMonitor(monitor.Handle, NativeMethods.MDT_EFFECTIVE_DPI, out var dpi, out _) == 0 ? dpi / 96.0 : 1.0;
        var work = monitor.WorkArea;
        var width = (int)Math.Ceiling(size.Width * scale);
        var height = (int)Math.Ceiling(size.Height * scale);
        var (x, y) = position(work, width, height, (int)(MarginDips * scale));
        // Kept inside the work area; a window larger than it keeps its top-left corner visible.
        x = Math.Max(work.X, Math.Min(x, work.X + work.Width - width));
        y = Math.Max(work.Y, Math.Min(y, work.Y + work.Height - height));
        NativeMethods.SetWindowPos(handle, IntPtr.Zero, x, y, 0, 0,
            NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
    }
}
