/*
 * Captures the virtual screen or a region of it through GDI into a top-down 32-bit pixel buffer.
 * Public methods check sizes and bounds, then Capture copies the screen into a memory bitmap and
 * reads its rows back. Capture releases the native handles in a finally block on both success and
 * failure.
 */
using System.Runtime.InteropServices;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Layout;
using ZenvaZa.Native;

namespace ZenvaZa.Services;

internal sealed class ScreenCaptureService : IScreenCaptureService
{
    /// <summary>
    /// Caps the 4-bytes-per-pixel buffer near 375 million pixels; three 2560×1440 monitors need
    /// only about 44 MB.
    /// </summary>
    private const long MaxBytes = 1_500_000_000;
    private const int MaxRegionSide = 4096;

    /// <summary>
    /// The origin can be negative when monitors lie left of or above the primary one.
    /// </summary>
    public PixelRect VirtualBounds => new(
        NativeMethods.GetSystemMetrics(NativeMethods.SM_XVIRTUALSCREEN),
        NativeMethods.GetSystemMetrics(NativeMethods.SM_YVIRTUALSCREEN),
        NativeMethods.GetSystemMetrics(NativeMethods.SM_CXVIRTUALSCREEN),
        NativeMethods.GetSystemMetrics(NativeMethods.SM_CYVIRTUALSCREEN));

    public ScreenSnapshot CaptureVirtualScreen()
    {
        var bounds = VirtualBounds;
        if (bounds.Width <= 0 || bounds.Height <= 0)
            throw new ScreenCaptureException("Windows did not report a usable screen size.");
        // Multiplying in long keeps huge dimensions from overflowing int before the comparison.
        if ((long)bounds.Width * bounds.Height * 4 > MaxBytes)
            throw new ScreenCaptureException("The combined screen area is too large to capture.");
        return Capture(bounds.X, bounds.Y, bounds.Width, bounds.Height);
    }

    public ScreenSnapshot CaptureRegion(PixelRect region)
    {
        // Each side of a region is capped at 4096 px.
        if (region.Width <= 0 || region.Height <= 0 || region.Width > MaxRegionSide || region.Height > MaxRegionSide)
            throw new ScreenCaptureException("The requested screen region has an unsupported size.");
        var bounds = VirtualBounds;
        if (bounds.Width <= 0 || bounds.Height <= 0 || !ContainsRect(bounds, region))
            throw new ScreenCaptureException("The requested region is outside the visible desktop.");
        return Capture(region.X, region.Y, region.Width, region.Height);
    }

    private static bool ContainsRect(PixelRect outer, PixelRect inner)
        => inner.X >= outer.X &&
           inner.Y >= outer.Y &&
           (long)inner.X + inner.Width <= (long)outer.X + outer.Width &&
           (long)inner.Y + inner.Height <= (long)outer.Y + outer.Height;

    private static ScreenSnapshot Capture(int x, int y, int w, int h)
    {
        var screen = IntPtr.Zero;
        var memory = IntPtr.Zero;
        var bitmap = IntPtr.Zero;
        var old = IntPtr.Zero;
        try
        {
            screen = NativeMethods.GetDC(IntPtr.Zero);
            if (screen == IntPtr.Zero)
                throw new ScreenCaptureException("Windows denied access to the screen.");
            memory = NativeMethods.CreateCompatibleDC(screen);
            bitmap = NativeMethods.CreateCompatibleBitmap(screen, w, h);
            if (memory == IntPtr.Zero || bitmap == IntPtr.Zero)
                throw new ScreenCaptureException("Not enough graphics memory to capture the screen.");
            // SelectObject returns null or -1 on failure; old is reset so the finally block does
            // not try to re-select it.
            old = NativeMethods.SelectObject(memory, bitmap);
            if (old == IntPtr.Zero || old == new IntPtr(-1))
            {
                old = IntPtr.Zero;
                throw new ScreenCaptureException("Windows could not prepare the screen capture buffer.");
            }
            // SRCCOPY | CAPTUREBLT
            if (!NativeMethods.BitBlt(memory, 0, 0, w, h, screen, x, y, 0x40CC0020u))
                throw new ScreenCaptureException("Windows refused to copy the screen (it may be locked or protected).");
            // The bitmap is selected back out before GetDIBits, which Win32 requires.
            var captured = NativeMethods.SelectObject(memory, old);
            if (captured == IntPtr.Zero || captured == new IntPtr(-1))
                throw new ScreenCaptureException("Windows could not finalize the screen capture buffer.");
            // Cleared because the original object is already restored.
            old = IntPtr.Zero;

            var info = new NativeMethods.BITMAPINFOHEADER
            {
                biSize = (uint)Marshal.SizeOf<NativeMethods.BITMAPINFOHEADER>(),
                biWidth = w,
                biHeight = -h,
                biPlanes = 1,
                biBitCount = 32,
                biCompression = NativeMethods.BI_RGB
            };
            // This fits int: a region is at most 4096×4096×4 = 67,108,864 bytes, and the
            // whole-screen cap stays below int.MaxValue.
            var pixels = new byte[w * h * 4];
            // GetDIBits returns the number of rows copied; anything short of h counts as failure.
            if (NativeMethods.GetDIBits(memory, bitmap, 0, (uint)h, pixels, ref info, NativeMethods.DIB_RGB_COLORS) != h)
                throw new ScreenCaptureException("Windows returned an incomplete screen image. Please try again.");
            // Bounds are in screen coordinates, so a crop can map back to the desktop.
            return new ScreenSnapshot(new PixelRect(x, y, w, h), pixels);
        }
        finally
        {
            // If the bitmap is still selected after an exception, the original object is put back
            // before the DC is deleted.
            if (old != IntPtr.Zero && memory != IntPtr.Zero)
            {
                var restored = NativeMethods.SelectObject(memory, old);
                if (restored != IntPtr.Zero && restored != new IntPtr(-1))
                    old = IntPtr.Zero;
            }
            if (memory != IntPtr.Zero) NativeMethods.DeleteDC(memory);
            if (bitmap != IntPtr.Zero) NativeMethods.DeleteObject(bitmap);
            if (screen != IntPtr.Zero) NativeMethods.ReleaseDC(IntPtr.Zero, screen);
        }
    }
}
