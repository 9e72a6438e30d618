using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZenvaZa.Controls;

/// <summary>
/// Draws a square frame of screen pixels enlarged: each sample a sharp square block, never
/// smoothed, so neighbouring colours stay tellable apart. The centre sample, the one whose colour
/// is read out, is outlined.
/// </summary>
public sealed class PixelMagnifierView : FrameworkElement
{
    private static readonly Pen GridPen = CreatePen(Color.FromArgb(0x40, 0x80, 0x80, 0x80), 1);
    private static readonly Pen CenterPen = CreatePen(Colors.White, 1.5);
    private static readonly Pen CenterShadowPen = CreatePen(Colors.Black, 3);

    private BitmapSource? _frame;
    private int _size;
    private double _zoom;
    private bool _showGrid;

    public PixelMagnifierView()
    {
        ClipToBounds = true;
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
    }

    /// <summary>DIPs per sample; 0 fits the frame into the view.</summary>
    public double Zoom
    {
        get => _zoom;
        set { _zoom = value; InvalidateVisual(); }
    }

    public bool ShowGrid
    {
        get => _showGrid;
        set { _showGrid = value; InvalidateVisual(); }
    }

    /// <summary>Takes a size × size BGRA frame; alpha is ignored, as GDI leaves it 0.</summary>
    public void SetFrame(byte[] bgra, int size)
    {
        var frame = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgr32, null, bgra, size * 4);
        frame.Freeze();
        _frame = frame;
        _size = size;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        dc.DrawRectangle(Brushes.Black, null, new Rect(0, 0, ActualWidth, ActualHeight));
        if (_frame is null || _size == 0)
        {
            return;
        }

        var cell = _zoom > 0 ? _zoom : Math.Min(ActualWidth, ActualHeight) / _size;
        // Centred on the view, so the centre sample sits in the middle even when the frame
        // overflows the view and is clipped.
        var left = (ActualWidth - cell * _size) / 2;
        var top = (ActualHeight - cell * _size) / 2;
        dc.DrawImage(_frame, new Rect(left, top, cell * _size, cell * _size));

        if (_showGrid && cell >= 4)
        {
            for (var i = 1; i < _size; i++)
            {
                dc.DrawLine(GridPen, new Point(left + i * cell, top), new Point(left + i * cell, top + cell * _size));
                dc.DrawLine(GridPen, new Point(left, top + i * cell), new Point(left + cell * _size, top + i * cell));
            }
        }

        var center = new Rect(left + (_size / 2) * cell, top + (_size / 2) * cell, cell, cell);
        dc.DrawRectangle(null, CenterShadowPen, center);
        dc.DrawRectangle(null, CenterPen, center);
    }

    private static Pen CreatePen(Color color, double thickness)
    {
        var pen = new Pen(new SolidColorBrush(color), thickness);
        pen.Freeze();
        return pen;
    }
}
