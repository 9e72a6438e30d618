using System.Windows;
using System.Windows.Input;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Services;

namespace ZenvaZa.Views;

/// <summary>
/// The Color Picker's compact, non-blocking utility window, bound to its view model.
/// </summary>
public partial class ColorPickerWindow
{
    private readonly WindowPlacementService _placement;

    internal ColorPickerWindow(ColorPickerViewModel viewModel, WindowPlacementService placement)
    {
        _placement = placement;
        ToolResources.Apply(this);
        InitializeComponent();

        Title = ToolBranding.WindowTitle("Color Picker");
        DataContext = viewModel;
        // Caps height at the work area less 24, but never below 420, even on very short screens.
        MaxHeight = Math.Max(420, SystemParameters.WorkArea.Height - 24);
    }

    internal void BringToFront()
    {
        ToolWindows.OwnByMainWindow(this);
        // Topmost is raised briefly so activation brings the window to the front.
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        // The earlier Topmost value is restored, so the window only becomes topmost for the moment
        // it is activated.
        bool wasTopmost = Topmost;
        SetCurrentValue(TopmostProperty, true);
        Activate();
        SetCurrentValue(TopmostProperty, wasTopmost);
    }

    /// <summary>
    /// Measures the content against the capped height while still hidden, then centres the
    /// window on the cursor's monitor.
    /// </summary>
    private void OnSourceInitialized(object sender, EventArgs e)
    {
        // Measured while still hidden, so SizeToContent has not yet given a real height to place
        // by.
        var measured = (FrameworkElement)Content;
        measured.Measure(new Size(Width, MaxHeight));
        // The height passed for placement is clamped to MaxHeight, so tall content cannot push the
        // window past the monitor.
        _placement.CenterOnCursorMonitor(this, new Size(Width, Math.Min(measured.DesiredSize.Height, MaxHeight)));
    }

    private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
        {
            try
            {
                DragMove();
            }
            catch (InvalidOperationException)
            {
                // A native move/size loop was already active.
            }
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }
}
