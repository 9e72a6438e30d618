using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Logging;

namespace ZenvaZa.Views;

/// <summary>
/// Standalone-tool branding. One knob: set <see cref="ProductName"/> to your product before the
/// first window opens, and every window title refers to that product.
/// </summary>
internal static class ToolBranding
{
    public static string ProductName { get; set; } = "ZenvaZa";

    /// <summary>
    /// For example, "Screenshot" gives "ZenvaZa - Screenshot".
    /// </summary>
    public static string WindowTitle(string toolName) => ProductName + " - " + toolName;
}

/// <summary>
/// Shared styles merged into each tool window's own resources. The dictionary is loaded once
/// and cached.
/// </summary>
internal static class ToolResources
{
    private static readonly Uri StylesUri = new("pack://application:,,,/ZenvaZa;component/Resources/Styles.xaml");
    private static ResourceDictionary _shared;

    /// <summary>
    /// Created on first use; every window merges this same instance.
    /// </summary>
    public static ResourceDictionary Shared => _shared ??= new ResourceDictionary { Source = StylesUri };

    public static void Apply(FrameworkElement element)
    {
        // The Contains check makes repeated calls on one element merge the dictionary only once.
        if (!element.Resources.MergedDictionaries.Contains(Shared))
        {
            element.Resources.MergedDictionaries.Add(Shared);
        }

        // A window's own XAML may still set its Background afterwards, as the overlays do.
        if (element is Window window)
        {
            window.SetResourceReference(Control.BackgroundProperty, "Brush.Window");
            window.SetResourceReference(Control.ForegroundProperty, "Brush.Text");
        }
    }
}

/// <summary>
/// What the borderless tool windows added beside the main window share: dragging by the title bar
/// and coming to the front when opened again.
/// </summary>
internal static class ToolWindows
{
    public static void DragByTitleBar(Window window, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
        {
            try
            {
                window.DragMove();
            }
            catch (InvalidOperationException)
            {
                // A native move/size loop was already active.
            }
        }
    }

    /// <summary>Topmost is raised only for the moment of activation, then given back.</summary>
    public static void BringToFront(Window window)
    {
        OwnByMainWindow(window);
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        bool wasTopmost = window.Topmost;
        window.SetCurrentValue(Window.TopmostProperty, true);
        window.Activate();
        window.SetCurrentValue(Window.TopmostProperty, wasTopmost);
    }

    /// <summary>
    /// While the main window is shown, a tool window is owned by it: Windows keeps an owned window
    /// above its owner, so the main window, topmost while pinned, cannot cover it.
    /// </summary>
    public static void OwnByMainWindow(Window window)
    {
        if (Application.Current.MainWindow is { IsVisible: true } main)
        {
            window.Owner = main;
        }
    }

    /// <summary>Esc closes a tool window.</summary>
    public static void CloseOnEscape(Window window, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            window.Close();
        }
    }
}
