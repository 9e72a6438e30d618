using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Layout;

namespace ZenvaZa.Core.Magnifier;

/// <summary>
/// Builds the magnifier's frame from only the part of the screen that exists: at a screen edge the
/// square centred on the pointer hangs over nothing, and that part stays black.
/// </summary>
public static class MagnifierFrame
{
    /// <exception cref="ScreenCaptureException">The square lies wholly outside bounds, or the
    /// capture failed.</exception>
    public static MagnifierSample Compose(PixelRect bounds, PixelPoint cursor, int size, Func<PixelRect, ScreenSnapshot> capture)
    {
        var square = new PixelRect(cursor.X - size / 2, cursor.Y - size / 2, size, size);
        var visible = bounds.Intersect(square);
        if (visible.IsEmpty)
        {
            throw new ScreenCaptureException("The pointer is outside the visible desktop.");
        }

        var part = capture(visible);
        var frame = new byte[size * size * 4];
        var pixels = part.Pixels;
        var rowBytes = part.Bounds.Width * 4;
        for (var row = 0; row < part.Bounds.Height; row++)
        {
            var target = ((part.Bounds.Y - square.Y + row) * size + (part.Bounds.X - square.X)) * 4;
            pixels.Slice(row * rowBytes, rowBytes).CopyTo(frame.AsSpan(target));
        }

        part.TryGetPixel(cursor, out var center);
        return new MagnifierSample(frame, size, cursor, center);
    }
}
