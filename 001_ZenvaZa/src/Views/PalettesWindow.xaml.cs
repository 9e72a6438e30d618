using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Services;

namespace ZenvaZa.Views;

/// <summary>
/// The saved palettes: create, rename, edit, delete, import and export. The file dialogs are
/// handed to the view model as its choosers.
/// </summary>
public partial class PalettesWindow
{
    private readonly WindowPlacementService _placement;

    internal PalettesWindow(PalettesViewModel viewModel, WindowPlacementService placement)
    {
        _placement = placement;
        ToolResources.Apply(this);
        InitializeComponent();

        Title = ToolBranding.WindowTitle("Palettes");
        DataContext = viewModel;

        viewModel.ChooseSaveFile = (suggested, extension) =>
        {
            SaveFileDialog dialog = new()
            {
                FileName = suggested,
                DefaultExt = extension,
                AddExtension = true,
                OverwritePrompt = true,
                Filter = $"{extension.TrimStart('.').ToUpperInvariant()} file (*{extension})|*{extension}",
                Title = "Export palette"
            };
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        };
        viewModel.ChooseOpenFile = () =>
        {
            OpenFileDialog dialog = new() { Filter = "Palette (*.json)|*.json", Title = "Import palette" };
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        };
    }

    internal void BringToFront() => ToolWindows.BringToFront(this);

    private void OnSourceInitialized(object? sender, EventArgs e) => _placement.CenterOnCursorMonitor(this, new Size(Width, Height));

    private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e) => ToolWindows.DragByTitleBar(this, e);

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

    private void OnPreviewKeyDown(object sender, KeyEventArgs e) => ToolWindows.CloseOnEscape(this, e);
}
