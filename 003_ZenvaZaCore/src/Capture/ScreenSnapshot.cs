/*
 * Holds one captured screen area as a BGRA byte buffer, four bytes per pixel and row after row,
 * placed in screen coordinates by its bounds. The constructor ties the buffer length to the
 * bounds. Cropping and pixel lookup both turn screen coordinates into offsets in that buffer.
 */
using System;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Layout;

namespace ZenvaZa.Core.Capture;

public sealed class ScreenSnapshot
{
    private readonly byte[] _bgra;

    public ScreenSnapshot(PixelRect bounds, byte[] bgra)
    {
        if (bounds.Width <= 0 || bounds.Height <= 0) throw new ArgumentException("Snapshot must have a positive size.", nameof(bounds));
        // The product is computed as a long so it cannot wrap before the comparison. Example: a
        // 3x2 snapshot needs exactly 24 bytes.
        if ((long)bounds.Width * bounds.Height * 4 != bgra.Length) throw new ArgumentException("Pixel buffer does not match the snapshot size.", nameof(bgra));
        Bounds = bounds;
        // The caller's array is kept as is, not copied.
        _bgra = bgra;
    }

    public PixelRect Bounds { get; }
    public bool Contains(PixelPoint p) => Bounds.Contains(p);
    public ReadOnlySpan<byte> Pixels => _bgra;

    public bool TryCrop(PixelRect screenRect, out ScreenSnapshot? cropped)
    {
        cropped = null;
        var intersection = Bounds.Intersect(screenRect);
        if (intersection.IsEmpty) return false;
        long size = (long)intersection.Width * intersection.Height * 4;
        // The crop fails when the result could not fit in a single array.
        if (size > int.MaxValue) return false;
        var buffer = new byte[(int)size];
        int sourceRow = checked(Bounds.Width * 4);
        int copyRow = intersection.Width * 4;
        for (int row = 0; row < intersection.Height; row++)
        {
            // Example: bounds at (100,50) with width 10 and intersection at (103,52) gives
            // sourceRow 40, so row 0 starts at 2*40 + 3*4 = 92.
            int source = ((intersection.Y - Bounds.Y + row) * sourceRow) + ((intersection.X - Bounds.X) * 4);
            Buffer.BlockCopy(_bgra, source, buffer, row * copyRow, copyRow);
        }
        cropped = new ScreenSnapshot(intersection, buffer);
        return true;
    }

    public bool TryGetPixel(PixelPoint screenPoint, out Rgb color)
    {
        color = default;
        if (!Bounds.Contains(screenPoint)) return false;
        int x = screenPoint.X - Bounds.X;
        int offset = (((screenPoint.Y - Bounds.Y) * Bounds.Width) + x) * 4;
        // Bytes are stored in blue, green, red, alpha order, so red is at offset + 2.
        color = new Rgb(_bgra[offset + 2], _bgra[offset + 1], _bgra[offset]);
        return true;
    }

    public bool IsEntirelyBlack()
    {
        // The alpha byte of each pixel is ignored.
        for (int i = 0; i < _bgra.Length; i += 4)
            if (_bgra[i] != 0 || _bgra[i + 1] != 0 || _bgra[i + 2] != 0) return false;
        return true;
    }
}
