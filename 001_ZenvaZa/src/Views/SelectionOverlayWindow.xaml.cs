using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ZenvaZa.Core.Layout;

namespace ZenvaZa.Views;

/// <summary>A text button offered in the selection hint and the toolbar's action list.</summary>
/// <param name="Id">Stable id the tool controller matches on.</param>
/// <param name="Text">Button text.</param>
/// <param name="Enabled">False shows the button disabled and greyed out.</param>
/// <param name="ToolTip">Explains what the button does, including when it is disabled.</param>
internal sealed record OverlayAction(string Id, string Text, bool Enabled, string ToolTip);

/// <summary>
/// Borderless topmost window covering one monitor for region selection and its
/// editing toolbar. It draws the dim overlay, the rectangle, the size label, the eight handles
/// and the toolbar, and exposes what it sees as events. Every decision (what a drag does,
/// whether Enter confirms) belongs to the tool controller.
/// </summary>
public partial class SelectionOverlayWindow : Window
{
    /// <summary>
    /// Index order matches the points in PlaceHandles: clockwise from the top-left corner.
    /// </summary>
    private readonly Rectangle[] _handles = new Rectangle[8];
    private readonly PixelRect _bounds;

    internal SelectionOverlayWindow(PixelRect monitorBounds)
    {
        _bounds = monitorBounds;
        ToolResources.Apply(this);
        // Shared styles must be merged first, because each handle below calls FindResource for
        // "Brush.Teal".
        InitializeComponent();

        for (int position = 0; position < _handles.Length; position++)
        {
            Rectangle handle = new()
            {
                Width = 9,
                Height = 9,
                Fill = Brushes.White,
                Stroke = (Brush)FindResource("Brush.Teal"),
                StrokeThickness = 1.5,
                Visibility = Visibility.Collapsed
            };
            _handles[position] = handle;
            Surface.Children.Add(handle);
        }
    }

    internal event Action PointerDown;
    internal event Action PointerMove;
    internal event Action PointerUp;
    internal event Action Cancelled;
    internal event Action DeactivatedCheck;
    internal event Action<Key, ModifierKeys> KeyPressed;
    internal event Action<string> ActionRequested;

    /// <summary>The monitor this window covers, in virtual pixels.</summary>
    internal PixelRect Bounds => _bounds;

    private double Scale => VisualTreeHelper.GetDpi(this).DpiScaleX;

    /// <summary>Sets the hint line at the bottom left: instruction plus the escape buttons.</summary>
    internal void SetHint(string text, IReadOnlyList<OverlayAction> actions)
    {
        HintText.Text = text;
        HintActions.Children.Clear();
        foreach (OverlayAction overlayAction in actions)
        {
            // Copy the id to a local so each click handler raises its own button's id.
            string id = overlayAction.Id;
            Button button = new()
            {
                Content = overlayAction.Text,
                IsEnabled = overlayAction.Enabled,
                ToolTip = overlayAction.ToolTip,
                Margin = new Thickness(12, 0, 0, 0),
                Padding = new Thickness(10, 4, 10, 4),
                FontSize = 11,
                Style = (Style)FindResource("ActionButtonStyle")
            };
            // Disabled buttons still show their tooltip, which explains why they are disabled.
            ToolTipService.SetShowOnDisabled(button, true);
            button.Click += (_, _) => ActionRequested?.Invoke(id);
            HintActions.Children.Add(button);
        }
    }

    private void PlaceHandles(Rect r, bool visible, double w, double h)
    {
        double midX = r.X + r.Width / 2, midY = r.Y + r.Height / 2;
        // Corners and edge midpoints, clockwise from top-left: top, top-right, right,
        // bottom-right, bottom, bottom-left, left.
        Point[] points =
        [
            new Point(r.Left, r.Top), new Point(midX, r.Top), new Point(r.Right, r.Top),
            new Point(r.Right, midY), new Point(r.Right, r.Bottom), new Point(midX, r.Bottom),
            new Point(r.Left, r.Bottom), new Point(r.Left, midY)
        ];
        for (int position = 0; position < _handles.Length; position++)
        {
            Point p = points[position];
            // A handle whose centre lies more than one pixel outside the window is hidden even
            // when visible is true.
            bool onScreen = p.X >= -1 && p.X <= w + 1 && p.Y >= -1 && p.Y <= h + 1;
            _handles[position].Visibility = visible && onScreen ? Visibility.Visible : Visibility.Collapsed;
            // Offset by half the 9-unit handle size so the handle is centred on its point.
            Canvas.SetLeft(_handles[position], p.X - 4.5);
            Canvas.SetTop(_handles[position], p.Y - 4.5);
        }
    }

    private void HideHandles()
    {
        foreach (Rectangle handle in _handles)
        {
            handle.Visibility = Visibility.Collapsed;
        }
    }

    private void OnSourceInitialized(object sender, EventArgs e) => Cover();

    /// <summary>
    /// Draws the selection as the session asks: its frame and handles, the dim outside it, and the
    /// label under it on the monitor that holds the selection's centre. Screen pixels become this
    /// window's DIPs through Bounds and Scale.
    /// </summary>
    internal void Render(PixelRect? selection, bool showHandles, bool dim, string? labelText, string? labelButtonText)
    {
        double w = ActualWidth, h = ActualHeight;
        Geometry everything = new RectangleGeometry(new Rect(0, 0, w, h));
        Label.Visibility = Visibility.Collapsed;
        if (selection is not { } s)
        {
            Frame.Visibility = Visibility.Collapsed;
            HideHandles();
            Dim.Data = dim ? everything : null;
            return;
        }

        Rect r = new((s.X - _bounds.X) / Scale, (s.Y - _bounds.Y) / Scale, s.Width / Scale, s.Height / Scale);
        Frame.Visibility = Visibility.Visible;
        Canvas.SetLeft(Frame, r.X);
        Canvas.SetTop(Frame, r.Y);
        Frame.Width = r.Width;
        Frame.Height = r.Height;
        Dim.Data = dim ? new CombinedGeometry(GeometryCombineMode.Exclude, everything, new RectangleGeometry(r)) : null;
        if (showHandles)
        {
            PlaceHandles(r, true, w, h);
        }
        else
        {
            HideHandles();
        }

        if (labelText is null || !_bounds.Contains(new PixelPoint(s.X + s.Width / 2, s.Y + s.Height / 2)))
        {
            return;
        }

        LabelText.Text = labelText;
        LabelButton.Content = labelButtonText;
        LabelButton.Visibility = labelButtonText is null ? Visibility.Collapsed : Visibility.Visible;
        Label.Visibility = Visibility.Visible;
        Label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Size size = Label.DesiredSize;
        // Below the selection, or above it when there is no room, always inside the window.
        double top = r.Bottom + 8 + size.Height <= h ? r.Bottom + 8 : r.Top - 8 - size.Height;
        Canvas.SetLeft(Label, Math.Clamp(r.Left, 0, Math.Max(0, w - size.Width)));
        Canvas.SetTop(Label, Math.Clamp(top, 0, Math.Max(0, h - size.Height)));
    }

    /// <summary>Sets the window exactly over its monitor, in physical pixels.</summary>
    private void Cover() => ZenvaZa.Native.MonitorHelper.Cover(this, _bounds);

    /// <summary>Once laid out, the hint goes to the bottom left corner.</summary>
    private void OnContentRendered(object? sender, EventArgs e)
    {
        Hint.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Canvas.SetLeft(Hint, 16);
        Canvas.SetTop(Hint, Math.Max(0, ActualHeight - Hint.DesiredSize.Height - 16));
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        // Activating on hover lets keys reach the overlay. This is skipped while the mouse is
        // captured so a drag is not disturbed.
        if (!IsActive && !IsMouseCaptured)
        {
            Activate();
        }

        PointerMove?.Invoke();
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // Capture ensures the button-up still arrives here if the pointer leaves the window
            // mid-drag.
            CaptureMouse();
            PointerDown?.Invoke();
        }
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            ReleaseMouseCapture();
            PointerUp?.Invoke();
        }
    }

    private void OnRightUp(object sender, MouseButtonEventArgs e)
    {
        // Marked handled so the right click does nothing else after cancelling.
        e.Handled = true;
        Cancelled?.Invoke();
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
        Key key = e.Key == Key.System ? e.SystemKey : e.Key;
        e.Handled = true; // Alt combinations and arrows must not menu or scroll behind the overlay.
        KeyPressed?.Invoke(key, Keyboard.Modifiers);
    }

    /// <summary>
    /// Stops clicks on the hint or label from bubbling up to the window's OnMouseDown and starting
    /// a selection.
    /// </summary>
    private void OnChromeMouseDown(object sender, MouseButtonEventArgs e) => e.Handled = true;

    private void OnLabelButtonClick(object sender, RoutedEventArgs e)
    {
        ActionRequested?.Invoke("label");
    }

    private void OnDeactivated(object sender, EventArgs e)
    {
        // Deferred to idle priority so the check runs after pending activation and focus changes
        // are processed.
        Dispatcher.BeginInvoke(new Action(() => DeactivatedCheck?.Invoke()),
            System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }
}
