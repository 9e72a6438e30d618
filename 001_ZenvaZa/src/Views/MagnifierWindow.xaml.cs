using System.Windows;
using System.Windows.Input;
using ZenvaZa.Core.Magnifier;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Services;

namespace ZenvaZa.Views;

/// <summary>
/// The Magnifier tool's compact, non-blocking window: a pixel zoom view fed with frames by
/// the service. Plus/minus zoom, G toggles the grid, C copies the HEX; Esc / Close close.
/// </summary>
public partial class MagnifierWindow
{
    private readonly WindowPlacementService _placement;
    private readonly MagnifierViewModel _viewModel;

    internal MagnifierWindow(MagnifierViewModel viewModel, WindowPlacementService placement)
    {
        _viewModel = viewModel;
        _placement = placement;
        ToolResources.Apply(this);
        InitializeComponent();

        Title = ToolBranding.WindowTitle("Magnifier");
        DataContext = viewModel;
        // Caps height at the work area less 24, but never below 480.
        MaxHeight = Math.Max(480, SystemParameters.WorkArea.Height - 24);
        // Applied once here, because ViewSettingsChanged only reports later changes.
        ApplyViewSettings();

        viewModel.ViewSettingsChanged += OnViewSettingsChanged;
        // Unhooked on close, so the view model does not keep a closed window alive.
        Closed += (_, _) => viewModel.ViewSettingsChanged -= OnViewSettingsChanged;
    }

    /// <summary>Shows a frame pushed in by the service.</summary>
    internal void ShowFrame(MagnifierSample sample)
    {
        View.SetFrame(sample.Bgra, sample.Size);
    }

    private void OnViewSettingsChanged(object? sender, EventArgs e)
    {
        ApplyViewSettings();
    }

    private void ApplyViewSettings()
    {
        View.Zoom = _viewModel.Zoom;
        View.ShowGrid = _viewModel.ShowGrid;
    }

    /// <summary>
    /// Measures the content against the capped height while still hidden, then places the
    /// window at the bottom left.
    /// </summary>
    private void OnSourceInitialized(object sender, EventArgs e)
    {
        var measured = (FrameworkElement)Content;
        // Measured while hidden, since SizeToContent has not yet set a height to place by.
        measured.Measure(new Size(Width, MaxHeight));
        _placement.PlaceBottomLeft(this, new Size(Width, Math.Min(measured.DesiredSize.Height, MaxHeight)));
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
        switch (e.Key)
        {
            case Key.Escape:
                e.Handled = true;
                Close();
                break;
            // Both the main-row and keypad plus and minus keys zoom.
            case Key.OemPlus:
            case Key.Add:
                e.Handled = true;
                _viewModel.ZoomInCommand.Execute(null);
                break;
            case Key.OemMinus:
            case Key.Subtract:
                e.Handled = true;
                _viewModel.ZoomOutCommand.Execute(null);
                break;
            // G only without modifiers, so shortcuts such as Ctrl+G are left alone.
            case Key.G when Keyboard.Modifiers == ModifierKeys.None:
                e.Handled = true;
                _viewModel.ToggleGridCommand.Execute(null);
                break;
            // Plain C and Ctrl+C both copy the hex value, but only when the command allows it; the
            // key is handled in either case.
            case Key.C when Keyboard.Modifiers is ModifierKeys.None or ModifierKeys.Control:
                e.Handled = true;
                if (_viewModel.CopyHexCommand.CanExecute(null))
                {
                    _viewModel.CopyHexCommand.Execute(null);
                }
                break;
        }
    }
}
