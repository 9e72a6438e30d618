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

    internal void BringToFront() => ToolWindows.BringToFront(this);

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        var measured = (FrameworkElement)Content;
        measured.Measure(new Size(Width, double.PositiveInfinity));
        _placement.CenterOnCursorMonitor(this, new Size(Width, measured.DesiredSize.Height));
    }

    private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e) => ToolWindows.DragByTitleBar(this, e);

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

    private void OnPreviewKeyDown(object sender, KeyEventArgs e) => ToolWindows.CloseOnEscape(this, e);
}
