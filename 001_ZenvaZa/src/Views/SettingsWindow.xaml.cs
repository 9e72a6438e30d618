using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Services;

namespace ZenvaZa.Views;

/// <summary>
/// The settings screen, bound to SettingsViewModel; the folder dialog is handed to it as its
/// chooser.
/// </summary>
public partial class SettingsWindow
{
    private readonly WindowPlacementService _placement;

    internal SettingsWindow(SettingsViewModel viewModel, WindowPlacementService placement)
    {
        _placement = placement;
        ToolResources.Apply(this);
        InitializeComponent();

        Title = ToolBranding.WindowTitle("Settings");
        DataContext = viewModel;
        viewModel.ChooseFolder = () =>
        {
            OpenFolderDialog dialog = new() { Title = "Screenshot folder", InitialDirectory = viewModel.ScreenshotFolder };
            return dialog.ShowDialog(this) == true ? dialog.FolderName : null;
        };
    }

    internal void BringToFront()
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        bool wasTopmost = Topmost;
        SetCurrentValue(TopmostProperty, true);
        Activate();
        SetCurrentValue(TopmostProperty, wasTopmost);
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        var measured = (FrameworkElement)Content;
        measured.Measure(new Size(Width, double.PositiveInfinity));
        _placement.CenterOnCursorMonitor(this, new Size(Width, measured.DesiredSize.Height));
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

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }
}
