using System.Windows;
using System.Windows.Interop;
using ZenvaZa.Core.Layout;

namespace ZenvaZa.Native;

/// <summary>One display: its whole area and the part the taskbar leaves free, in physical pixels.</summary>
internal sealed record MonitorInfo(IntPtr Handle, PixelRect Bounds, PixelRect WorkArea);

/// <summary>
/// Monitors and the cursor in physical pixels, the space screen captures and overlays share.
/// </summary>
internal static class MonitorHelper
{
    public static IReadOnlyList<MonitorInfo> GetMonitors()
    {
        var monitors = new List<MonitorInfo>();
        NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr handle, IntPtr _, ref NativeMethods.RECT _, IntPtr _) =>
        {
            if (Describe(handle) is { } monitor)
            {
                monitors.Add(monitor);
            }

            return true;
        }, IntPtr.Zero);
        return monitors;
    }

    public static PixelPoint GetCursor() =>
        NativeMethods.GetCursorPos(out var point) ? new PixelPoint(point.X, point.Y) : default;

    /// <summary>The monitor under the cursor, or the nearest one.</summary>
    public static MonitorInfo? GetCursorMonitor()
    {
        NativeMethods.GetCursorPos(out var point);
        return Describe(NativeMethods.MonitorFromPoint(point, NativeMethods.MONITOR_DEFAULTTONEAREST));
    }

    /// <summary>
    /// Puts an overlay exactly over a monitor. The second call is needed when the first moved the
    /// window onto a monitor of another DPI: WPF then rescales it, and only the second size holds.
    /// </summary>
    public static void Cover(Window window, PixelRect bounds)
    {
        var handle = new WindowInteropHelper(window).Handle;
        for (var pass = 0; pass < 2; pass++)
        {
            NativeMethods.SetWindowPos(handle, IntPtr.Zero, bounds.X, bounds.Y, bounds.Width, bounds.Height,
                NativeMethods.SWP_NOZORDER | NativeMethods.SWP_NOACTIVATE);
        }
    }

    private static MonitorInfo? Describe(IntPtr handle)
    {
        var info = new NativeMethods.MONITORINFO { cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.MONITORINFO>() };
        return NativeMethods.GetMonitorInfo(handle, ref info)
            ? new MonitorInfo(handle, ToRect(info.rcMonitor), ToRect(info.rcWork))
            : null;
    }

    private static PixelRect ToRect(NativeMethods.RECT r) => new(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
}
