using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Magnifier;
using ZenvaZa.Native;

namespace ZenvaZa.Views;

/// <summary>
/// Borderless, topmost overlay the Color Picker shows over a monitor. Click, Enter or Space
/// commits; Esc or right-click cancels; arrow keys nudge the real cursor by one pixel.
/// Samples are pushed in by the service through <see cref="ShowSample"/>.
/// </summary>
public partial class ColorPickerOverlayWindow
{
    private readonly PixelRect _monitorBounds;
    private bool _mouseWentDownHere;

    internal ColorPickerOverlayWindow(PixelRect monitorBounds)
    {
        // Kept so the overlay knows which monitor it covers; the bounds are in physical pixels,
        // not DIPs.
        _monitorBounds = monitorBounds;
        ToolResources.Apply(this);
        InitializeComponent();
    }

    /// <summary>Raised on every mouse move over the overlay.</summary>
    internal event Action<ColorPickerOverlayWindow>? PointerMoved;

    internal event Action<ColorPickerOverlayWindow>? Committed;

    internal event Action? Cancelled;

    internal event Action? Nudged;

    /// <summary>True while the loupe shows a sample.</summary>
    internal bool ShowsPointer { get; private set; }

    internal System.Windows.Point PointerDip =>
        Mouse.GetPosition(this); // overlay local coordinates equal monitor-local DIP units.

    /// <summary>Updates the loupe to a fresh sample at the cursor's DIP location.</summary>
    internal void ShowSample(Rgb color, PixelPoint screenPoint, System.Windows.Point dip,
        MagnifierSample? zoom = null)
    {
        // A null zoom hides the magnified frame but still shows the swatch and text, so the loupe
        // can work without a zoom sample.
        if (zoom is not null)
        {
            ZoomView.SetFrame(zoom.Bgra, zoom.Size);
            ZoomFrame.Visibility = Visibility.Visible;
        }
        else
        {
            ZoomFrame.Visibility = Visibility.Collapsed;
        }

        // Frozen so the brush cannot change afterwards; a fresh brush is made per sample.
        Brush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
        brush.Freeze();
        Swatch.Background = brush;
        HexText.Text = ColorFormats.ToHex(color);
        RgbText.Text = "RGB " + ColorFormats.ToRgbString(color);
        PosText.Text = $"X {screenPoint.X}  Y {screenPoint.Y}";

        // Place the loupe just beside the cursor, flipping inside the overlay at the edges.
        Loupe.Visibility = Visibility.Visible;
        // Measured with unbounded space so DesiredSize holds the loupe's natural size before it is
        // placed, even on its first showing.
        Loupe.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        System.Windows.Size size = Loupe.DesiredSize;
        // The loupe sits 22 DIPs right of and below the cursor. At the right or bottom edge it
        // flips to 22 DIPs on the other side, e.g. cursor X 1900, width 1920, loupe 180 wide: 1922
        // + 180 overflows, so left becomes 1900 - 22 - 180 = 1698.
        double left = dip.X + 22;
        double top = dip.Y + 22;
        if (left + size.Width > ActualWidth)
        {
            left = dip.X - 22 - size.Width;
        }

        if (top + size.Height > ActualHeight)
        {
            top = dip.Y - 22 - size.Height;
        }

        // Clamped at 0 so a flip near a small overlay's top or left edge never pushes the loupe
        // off the canvas.
        Canvas.SetLeft(Loupe, Math.Max(0, left));
        Canvas.SetTop(Loupe, Math.Max(0, top));
        ShowsPointer = true;
    }

    internal void HideSample()
    {
        Loupe.Visibility = Visibility.Collapsed;
        ShowsPointer = false;
    }

    /// <summary>Covers the monitor before the window is first shown.</summary>
    private void OnSourceInitialized(object sender, EventArgs e)
    {
        Cover();
    }

    /// <summary>Sets the window exactly over its monitor, in physical pixels.</summary>
    private void Cover() => MonitorHelper.Cover(this, _monitorBounds);

    /// <summary>
    /// Covers again once shown, in case showing resized the window, and takes the keyboard so Esc
    /// works before the pointer moves.
    /// </summary>
    private void OnContentRendered(object? sender, EventArgs e)
    {
        Cover();
        if (_monitorBounds.Contains(MonitorHelper.GetCursor()))
        {
            Activate();
        }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // Activates the overlay on hover so arrow keys, Enter and Esc reach it without a click
        // first.
        if (!IsActive)
        {
            Activate();
        }

        PointerMoved?.Invoke(this);
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Records that the press began on this overlay, so a release left over from a press made
        // elsewhere does not commit a pick.
        _mouseWentDownHere = true;
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (!_mouseWentDownHere)
        {
            return;
        }

        // Handled so the release does not bubble to anything beneath the overlay.
        e.Handled = true;
        Committed?.Invoke(this);
    }

    private void OnRightUp(object sender, MouseButtonEventArgs e)
    {
        e.Handled = true;
        Cancelled?.Invoke();
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Reads SystemKey when Alt is held, so arrows and Enter still work while Alt is down.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        (int dx, int dy) = key switch
        {
            Key.Left => (-1, 0),
            Key.Right => (1, 0),
            Key.Up => (0, -1),
            Key.Down => (0, 1),
            _ => (0, 0),
        };

        // Esc is checked before the arrows; it maps to (0, 0) there and would otherwise fall
        // through to the Enter and Space branch test.
        if (key == Key.Escape)
        {
            e.Handled = true;
            Cancelled?.Invoke();
        }
        else if (dx != 0 || dy != 0)
        {
            e.Handled = true;
            // Reads the live cursor in physical pixels, so each nudge moves exactly one screen
            // pixel whatever the DPI scale.
            PixelPoint current = MonitorHelper.GetCursor();
            // Moves the real cursor by one physical pixel.
            NativeMethods.SetCursorPos(current.X + dx, current.Y + dy);

            // Raised after the move so listeners can sample the new cursor position, since the
            // move itself may raise no mouse event here.
            Nudged?.Invoke();
        }
        else if (key == Key.Enter || key == Key.Space)
        {
            e.Handled = true;
            Committed?.Invoke(this);
        }
    }

    private void OnDeactivated(object? sender, EventArgs e)
    {
        // Deferred to idle so focus handoffs settle before the check runs.
        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => DeactivatedCheck?.Invoke()));
    }

    internal event Action? DeactivatedCheck;
}
