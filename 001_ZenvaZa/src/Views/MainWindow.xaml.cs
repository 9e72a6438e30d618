using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ZenvaZa.Core.Settings;
using ZenvaZa.Core.Shell;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Services;

namespace ZenvaZa.Views;

/// <summary>
/// The launcher window: the tool tiles and the recent colours. Closing it only hides it to the
/// tray; the shell's Exit ends the app. Its position is kept in the settings.
/// </summary>
public partial class MainWindow
{
    private readonly ISettingsService _settings;
    private readonly WindowPlacementService _placement;
    private readonly IShellController _shell;

    internal MainWindow(MainViewModel viewModel, ISettingsService settings, WindowPlacementService placement, IShellController shell)
    {
        _settings = settings;
        _placement = placement;
        _shell = shell;
        ToolResources.Apply(this);
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>Set by the shell's Exit, so the closing that follows is not turned into a hide.</summary>
    internal bool Exiting { get; set; }

    /// <summary>
    /// Stores where the window is, so the next start opens it there. A window never shown has no
    /// position yet (Left and Top are NaN) and stores none.
    /// </summary>
    internal void SavePosition()
    {
        if (double.IsNaN(Left) || double.IsNaN(Top))
        {
            return;
        }

        int x = (int)Left, y = (int)Top;
        if (_settings.Current.WindowX != x || _settings.Current.WindowY != y)
        {
            _settings.Update(s => { s.WindowX = x; s.WindowY = y; });
        }
    }

    private void OnSourceInitialized(object? sender, EventArgs e)
    {
        if (_settings.Current is { WindowX: { } x, WindowY: { } y })
        {
            Left = x;
            Top = y;
            return;
        }

        var root = (FrameworkElement)Content;
        root.Measure(new Size(Width, double.PositiveInfinity));
        _placement.CenterOnCursorMonitor(this, new Size(Width, root.DesiredSize.Height));
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // Alt+F4 hides to the tray like the Hide button; Exit shuts the app down instead.
        if (Exiting)
        {
            return;
        }

        e.Cancel = true;
        _shell.HideMainWindow();
    }

    private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e) => ToolWindows.DragByTitleBar(this, e);
}
