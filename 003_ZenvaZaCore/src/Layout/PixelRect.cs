namespace ZenvaZa.Core.Layout;

/// <summary>
/// A rectangle in physical screen pixels. Right and Bottom are exclusive, and edges are summed in
/// long so a rectangle near int.MaxValue cannot overflow into a false answer.
/// </summary>
public readonly record struct PixelRect(int X, int Y, int Width, int Height)
{
    public bool IsEmpty => Width <= 0 || Height <= 0;

    public bool Contains(PixelPoint point) =>
        point.X >= X && point.Y >= Y && point.X < (long)X + Width && point.Y < (long)Y + Height;

    /// <summary>
    /// The overlap of the two rectangles; an empty rectangle when they do not overlap.
    /// </summary>
    public PixelRect Intersect(PixelRect other)
    {
        long left = Math.Max(X, other.X);
        long top = Math.Max(Y, other.Y);
        long right = Math.Min((long)X + Width, (long)other.X + other.Width);
        long bottom = Math.Min((long)Y + Height, (long)other.Y + other.Height);
        return right <= left || bottom <= top
            ? default
            : new PixelRect((int)left, (int)top, (int)(right - left), (int)(bottom - top));
    }
}
