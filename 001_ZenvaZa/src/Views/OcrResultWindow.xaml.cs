/*
 * Shows OCR results in an editable text box with a status line, plus Copy, Recognize-again and
 * Select-another-area actions. The owner drives it by calling SetBusy while recognition runs, then
 * SetResult or SetError. These three methods switch the text box's read-only state and the enabled
 * state of the language picker and Recognize button together, so those controls stay locked while
 * a run is in progress. The Recognize and Rescan clicks are handed back to the owner through the
 * two constructor callbacks, and the owner can read SelectedLanguage to find the language code to
 * use. Copy goes through the clipboard service and reports success or its error in the status
 * line.
 */
using System.Windows;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Services;

namespace ZenvaZa.Views;

/// <summary>
/// The OCR Text Capture result window: editable recognised text, a Copy action, language
/// re-recognition and selecting another area.
/// </summary>
public partial class OcrResultWindow
{
    private readonly IClipboardService _clipboard;
    private readonly WindowPlacementService _placement;
    private readonly Action _recognizeAgain;
    private readonly Action _selectAnotherArea;

    /// <summary>
    /// The window does no recognition itself; both actions are delegated to the supplied callbacks.
    /// </summary>
    internal OcrResultWindow(
        IClipboardService clipboard,
        WindowPlacementService placement,
        Action recognizeAgain,
        Action selectAnotherArea)
    {
        _clipboard = clipboard;
        _placement = placement;
        _recognizeAgain = recognizeAgain;
        _selectAnotherArea = selectAnotherArea;
        ToolResources.Apply(this);
        InitializeComponent();

        Title = ToolBranding.WindowTitle("OCR Text Capture");
    }

    /// <summary>The currently selected OCR language code (Tag on the picker items).</summary>
    internal string SelectedLanguage =>
        (LanguagePicker.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Tag as string ?? "eng";

    internal void SetBusy(string message)
    {
        StatusText.Text = message;
        StatusText.Foreground = (System.Windows.Media.Brush)FindResource("Brush.Muted");
        ResultText.IsReadOnly = true;
        LanguagePicker.IsEnabled = false;
        RecognizeButton.IsEnabled = false;
    }

    internal void SetResult(string text, string status)
    {
        ResultText.Text = text;
        ResultText.IsReadOnly = false;
        LanguagePicker.IsEnabled = true;
        RecognizeButton.IsEnabled = true;
        StatusText.Text = status;
        StatusText.Foreground = (System.Windows.Media.Brush)FindResource("Brush.OkText");
    }

    internal void SetError(string message)
    {
        // An error clears any earlier text but re-enables the controls, so the user can pick
        // another language and recognise again.
        ResultText.Text = string.Empty;
        ResultText.IsReadOnly = false;
        LanguagePicker.IsEnabled = true;
        RecognizeButton.IsEnabled = true;
        StatusText.Text = message;
        StatusText.Foreground = (System.Windows.Media.Brush)FindResource("Brush.WarnText");
    }

    internal void BringToFront()
    {
        if (WindowState == WindowState.Minimized)
        {
            WindowState = WindowState.Normal;
        }

        Activate();
        Topmost = true;
    }

    private void OnSourceInitialized(object sender, EventArgs e)
    {
        ((FrameworkElement)Content).Measure(new Size(Width, Height));
        // The window is centred on the cursor's monitor using its fixed Width and Height, before
        // it is first shown.
        _placement.CenterOnCursorMonitor(this, new Size(Width, Height));
    }

    private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
        {
            try
            {
                // DragMove is only reached while the left button is pressed, which is the state it
                // requires.
                DragMove();
            }
            catch (InvalidOperationException)
            {
                // A native move/size loop was already active.
            }
        }
    }

    private void OnRecognizeClick(object sender, RoutedEventArgs e)
    {
        _recognizeAgain();
    }

    private void OnRescanClick(object sender, RoutedEventArgs e)
    {
        _selectAnotherArea();
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        // Whitespace-only text counts as empty. In this case only the message changes; its colour
        // stays whatever the last state set.
        if (string.IsNullOrWhiteSpace(ResultText.Text))
        {
            StatusText.Text = "There is no recognized text to copy.";
            return;
        }

        if (_clipboard.TrySetText(ResultText.Text, out string? error))
        {
            StatusText.Text = "Text copied to clipboard.";
            StatusText.Foreground = (System.Windows.Media.Brush)FindResource("Brush.OkText");
        }
        else
        {
            // TrySetText may fail without giving a message, so a generic one is used instead.
            StatusText.Text = error ?? "Could not copy text to clipboard.";
            StatusText.Foreground = (System.Windows.Media.Brush)FindResource("Brush.WarnText");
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
        else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
        {
            e.Handled = true;
            OnCopyClick(this, new RoutedEventArgs());
        }
    }
}
