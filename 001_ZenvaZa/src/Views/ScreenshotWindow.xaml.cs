/*
 * Shows a captured screenshot from its view model's BGRA pixel buffer and lets the user copy or
 * save it. The constructor wires the view model in two directions: it supplies the save dialog the
 * view model calls through ChooseSavePath, and it listens for Bgra changes to rebuild the preview.
 * Placement on the cursor's monitor waits for SourceInitialized, when the content can be measured.
 * Keyboard shortcuts only forward to the view model's commands.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenvaZa.Core.ViewModels;
using ZenvaZa.Services;
using Microsoft.Win32;

namespace ZenvaZa.Views;

/// <summary>Preview and save window. The title bar drags, Escape closes, Ctrl+C copies and Ctrl+S saves.</summary>
public partial class ScreenshotWindow : Window
{
    private readonly ScreenshotViewModel _viewModel;
    private readonly WindowPlacementService _placement;

    internal ScreenshotWindow(ScreenshotViewModel viewModel, WindowPlacementService placement)
    {
        _viewModel = viewModel;
        _placement = placement;
        // The shared styles are merged before InitializeComponent so they are in place when the
        // markup loads.
        ToolResources.Apply(this);
        InitializeComponent();
        Title = ToolBranding.WindowTitle("Screenshot");
        DataContext = viewModel;
        // The window is kept 24 DIPs shorter than the work area but never below 480. For example,
        // a 1040 work area gives 1016, and a 400 work area gives 480.
        MaxHeight = Math.Max(480, SystemParameters.WorkArea.Height - 24);

        viewModel.ChooseSavePath = suggested =>
        {
            SaveFileDialog dialog = new()
            {
                FileName = suggested,
                DefaultExt = ".png",
                AddExtension = true,
                OverwritePrompt = true,
                Filter = "PNG image (*.png)|*.png",
                Title = "Save screenshot"
            };
            // A cancelled dialog returns null, which the view model receives instead of a path.
            return dialog.ShowDialog(this) == true ? dialog.FileName : null;
        };
        viewModel.PropertyChanged += OnViewModelChanged;
        // Unsubscribing means the view model's event no longer holds this window after it closes.
        Closed += (_, _) => viewModel.PropertyChanged -= OnViewModelChanged;
        UpdatePreview();
    }

    internal void BringToFront()
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        bool topmost = Topmost;
        // Topmost is raised only while Activate runs. SetCurrentValue then restores the earlier
        // value without replacing any binding on the property.
        SetCurrentValue(TopmostProperty, true);
        Activate();
        SetCurrentValue(TopmostProperty, topmost);
    }

    private void OnViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ScreenshotViewModel.Bgra))
        {
            UpdatePreview();
        }
    }

    private void UpdatePreview()
    {
        byte[] pixels = _viewModel.Bgra;
        if (pixels == null || _viewModel.PixelWidth <= 0)
        {
            Preview.Source = null;
            return;
        }

        // Bgr32 uses four bytes per pixel, so an 800-pixel-wide image has a 3200-byte stride.
        BitmapSource image = BitmapSource.Create(_viewModel.PixelWidth, _viewModel.PixelHeight, 96, 96,
            PixelFormats.Bgr32, null, pixels, _viewModel.PixelWidth * 4);
        image.Freeze();
        Preview.Source = image;
    }

    private void OnSourceInitialized(object sender, EventArgs e)
    {
        FrameworkElement root = (FrameworkElement)Content;

        root.Measure(new Size(Width, MaxHeight));
        // The measured content height is capped at MaxHeight, so tall content is centred at the
        // window's largest size.
        _placement.CenterOnCursorMonitor(this, new Size(Width, Math.Min(root.DesiredSize.Height, MaxHeight)));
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
                // The button was released before the move began.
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
            return;
        }

        // The modifiers must be exactly Control, so Ctrl+Shift+C does not match. When the command
        // cannot execute, the key is left unhandled.
        if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C
            && _viewModel.CopyCommand.CanExecute(null))
        {
            e.Handled = true;
            _viewModel.CopyCommand.Execute(null);
            return;
        }

        if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S
            && _viewModel.SaveCommand.CanExecute(null))
        {
            e.Handled = true;
            _viewModel.SaveCommand.Execute(null);
        }
    }
}
