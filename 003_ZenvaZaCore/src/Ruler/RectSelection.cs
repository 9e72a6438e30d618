using ZenvaZa.Core.Layout;

namespace ZenvaZa.Core.Ruler;

/// <summary>
/// A rectangle the user draws, moves, resizes and nudges on the overlay, in screen pixels. It
/// never leaves bounds; a resize dragged past the opposite edge flips instead of going negative.
/// </summary>
public sealed class RectSelection
{
    private readonly PixelRect _bounds;
    private SelectionHandle _handle;
    private PixelPoint _start;
    private PixelRect _origin;

    public RectSelection(PixelRect bounds) => _bounds = bounds;

    public SelectionMode Mode { get; private set; }

    /// <summary>Null while nothing with a width and a height is selected.</summary>
    public PixelRect? Current { get; private set; }

    public bool HasSelection => Current is not null;

    public void BeginDraw(PixelPoint point)
    {
        Mode = SelectionMode.Drawing;
        _start = Clamp(point);
        Current = null;
    }

    /// <summary>Body moves the selection; any other handle resizes from that edge or corner.</summary>
    public void BeginAdjust(SelectionHandle handle, PixelPoint point)
    {
        if (Current is not { } current || handle == SelectionHandle.None)
        {
            return;
        }

        Mode = handle == SelectionHandle.Body ? SelectionMode.Moving : SelectionMode.Resizing;
        _handle = handle;
        _start = point;
        _origin = current;
    }

    public void Update(PixelPoint point)
    {
        switch (Mode)
        {
            case SelectionMode.Drawing:
                Set(_start.X, _start.Y, Clamp(point).X, Clamp(point).Y);
                break;
            case SelectionMode.Moving:
                Current = Shift(_origin, point.X - _start.X, point.Y - _start.Y);
                break;
            case SelectionMode.Resizing:
                var (dx, dy) = (point.X - _start.X, point.Y - _start.Y);
                int left = _origin.X, top = _origin.Y, right = _origin.X + _origin.Width, bottom = _origin.Y + _origin.Height;
                if (_handle is SelectionHandle.TopLeft or SelectionHandle.Left or SelectionHandle.BottomLeft) left += dx;
                if (_handle is SelectionHandle.TopRight or SelectionHandle.Right or SelectionHandle.BottomRight) right += dx;
                if (_handle is SelectionHandle.TopLeft or SelectionHandle.Top or SelectionHandle.TopRight) top += dy;
                if (_handle is SelectionHandle.BottomLeft or SelectionHandle.Bottom or SelectionHandle.BottomRight) bottom += dy;
                var (a, b) = (Clamp(new PixelPoint(left, top)), Clamp(new PixelPoint(right, bottom)));
                Set(a.X, a.Y, b.X, b.Y);
                break;
        }
    }

    public void End() => Mode = SelectionMode.None;

    /// <summary>
    /// Which part of the selection is within radius of the point: corners before edges, edges
    /// before the inside.
    /// </summary>
    public SelectionHandle HitTest(PixelPoint point, int radius)
    {
        if (Current is not { } r)
        {
            return SelectionHandle.None;
        }

        bool Near(int value, int edge) => Math.Abs(value - edge) <= radius;
        bool left = Near(point.X, r.X), right = Near(point.X, r.X + r.Width);
        bool top = Near(point.Y, r.Y), bottom = Near(point.Y, r.Y + r.Height);
        bool withinX = point.X > r.X - radius && point.X < r.X + r.Width + radius;
        bool withinY = point.Y > r.Y - radius && point.Y < r.Y + r.Height + radius;
        return (left, right, top, bottom) switch
        {
            (true, _, true, _) => SelectionHandle.TopLeft,
            (_, true, true, _) => SelectionHandle.TopRight,
            (_, true, _, true) => SelectionHandle.BottomRight,
            (true, _, _, true) => SelectionHandle.BottomLeft,
            (_, _, true, _) when withinX => SelectionHandle.Top,
            (_, _, _, true) when withinX => SelectionHandle.Bottom,
            (true, _, _, _) when withinY => SelectionHandle.Left,
            (_, true, _, _) when withinY => SelectionHandle.Right,
            _ => r.Contains(point) ? SelectionHandle.Body : SelectionHandle.None
        };
    }

    public void Nudge(int dx, int dy)
    {
        if (Current is { } current)
        {
            Current = Shift(current, dx, dy);
        }
    }

    /// <summary>Moves the rectangle, stopping it at the edges of bounds.</summary>
    private PixelRect Shift(PixelRect r, int dx, int dy) => r with
    {
        X = Math.Clamp(r.X + dx, _bounds.X, _bounds.X + _bounds.Width - r.Width),
        Y = Math.Clamp(r.Y + dy, _bounds.Y, _bounds.Y + _bounds.Height - r.Height)
    };

    /// <summary>Edges may touch the far side of bounds, which is exclusive.</summary>
    private PixelPoint Clamp(PixelPoint p) => new(
        Math.Clamp(p.X, _bounds.X, _bounds.X + _bounds.Width),
        Math.Clamp(p.Y, _bounds.Y, _bounds.Y + _bounds.Height));

    private void Set(int x1, int y1, int x2, int y2)
    {
        var rect = new PixelRect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
        Current = rect.IsEmpty ? null : rect;
    }
}
