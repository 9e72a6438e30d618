/*
 * Holds the pixels, width and height of the latest capture and offers copy, save, save-as and
 * retake commands over them. SetCapture and ClearCapture replace or drop the pixels and raise
 * change notifications. Every command's enabled state depends on HasCapture and IsBusy, so each
 * change to either is followed by RaiseStates. Saves take their inputs on the calling thread,
 * encode and write the PNG inside Task.Run, then report through the shared status pair and the
 * optional Notify callback. IsBusy stops a second save from starting while one runs, and the
 * finally block resets it even if encoding throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Imaging;
using ZenvaZa.Core.Mvvm;
using ZenvaZa.Core.Screenshots;
using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// The screenshot that has just been taken, and what can be done with it.
///
/// The pixels stay resident so Copy never needs to re-acquire a frame. The PNG
/// encode for Save runs on a background task.
/// </summary>
public sealed class ScreenshotViewModel : ObservableObject
{
    private readonly ISettingsService _settings;
    private readonly IClipboardService _clipboard;
    private readonly Func<DateTime> _now;

    private byte[]? _bgra;
    private int _width;
    private int _height;
    private bool _isBusy;
    private string _statusMessage = string.Empty;
    private bool _statusIsError;

    public ScreenshotViewModel(
        ISettingsService settings,
        IClipboardService clipboard,
        Action retake,
        Func<DateTime>? now = null)
    {
        _settings = settings;
        _clipboard = clipboard;
        // Without an injected clock, local time is read at the moment each save starts.
        _now = now ?? (() => DateTime.Now);

        CopyCommand = new RelayCommand(Copy, () => CanAct);
        // The save task is started and not awaited, so the command returns at once; IsBusy then
        // disables the commands until the task ends.
        SaveCommand = new RelayCommand(() => _ = SaveAsync(), () => CanAct);
        SaveAsCommand = new RelayCommand(() => _ = SaveAsAsync(), () => CanAct);
        // Retake needs no capture, only that no save is running.
        RetakeCommand = new RelayCommand(retake, () => !IsBusy);
    }

    /// <summary>
    /// The save-as file dialog.
    /// Receives the suggested file name; returns the absolute path, or null.
    /// </summary>
    public Func<string, string?>? ChooseSavePath { get; set; }

    /// <summary>
    /// Balloon notification: title and text.
    /// </summary>
    public Action<string, string>? Notify { get; set; }

    public bool HasCapture => _bgra is not null;

    public byte[]? Bgra => _bgra;

    public int PixelWidth => _width;

    public int PixelHeight => _height;

    public string InfoText
    {
        get
        {
            if (!HasCapture)
            {
                return "No screenshot yet";
            }

            return $"{_width} × {_height} px";
        }
    }

    public string SaveFolderText => ScreenshotFiles.ResolveDirectory(_settings.Current);

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // RaiseStates runs only when the value actually changed, because SetProperty returns
            // false when the new value equals the old one.
            if (SetProperty(ref _isBusy, value))
            {
                RaiseStates();
            }
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool StatusIsError
    {
        get => _statusIsError;
        private set => SetProperty(ref _statusIsError, value);
    }

    public ICommand CopyCommand { get; }

    public ICommand SaveCommand { get; }

    public ICommand SaveAsCommand { get; }

    public ICommand RetakeCommand { get; }

    private bool CanAct => HasCapture && !IsBusy;

    /// <summary>
    /// Replaces the current image with a new capture's pixels.
    /// </summary>
    public void SetCapture(byte[] bgra, int width, int height)
    {
        _bgra = bgra;
        _width = width;
        _height = height;

        // A new capture clears any earlier status, whether it was a success or an error.
        StatusMessage = string.Empty;
        StatusIsError = false;

        OnPropertyChanged(nameof(HasCapture));
        OnPropertyChanged(nameof(Bgra));
        OnPropertyChanged(nameof(PixelWidth));
        OnPropertyChanged(nameof(PixelHeight));
        OnPropertyChanged(nameof(InfoText));
        // SaveFolderText is re-read here so the shown folder follows the current settings;
        // ClearCapture does not raise it.
        OnPropertyChanged(nameof(SaveFolderText));
        RaiseStates();
    }

    /// <summary>
    /// Surfaces a capture failure in the same status slot.
    /// </summary>
    public void ShowError(string message)
    {
        SetStatus(message, isError: true);
    }

    public void ClearCapture()
    {
        _bgra = null;
        // The zero size goes with the null buffer, and InfoText falls back to its no-screenshot
        // text through HasCapture alone; the status message is left as it was.
        _width = _height = 0;

        OnPropertyChanged(nameof(HasCapture));
        OnPropertyChanged(nameof(Bgra));
        OnPropertyChanged(nameof(PixelWidth));
        OnPropertyChanged(nameof(PixelHeight));
        OnPropertyChanged(nameof(InfoText));
        RaiseStates();
    }

    public void Copy()
    {
        if (_bgra is null)
        {
            return;
        }

        if (_clipboard.TrySetImage(_bgra, _width, _height, out var error))
        {
            SetStatus("Screenshot copied to the clipboard", isError: false);
            Notify?.Invoke("Screenshot copied", $"{_width} × {_height} px is on the clipboard.");
        }
        else
        {
            SetStatus(error ?? "Could not copy the screenshot.", isError: true);
        }
    }

    public async Task SaveAsync()
    {
        if (_bgra is null || IsBusy)
        {
            return;
        }

        // Local copies are taken before the await, so a SetCapture or ClearCapture during the
        // encode does not change which buffer or size gets written. The array reference is copied,
        // not its contents.
        var bgra = _bgra;
        var (width, height) = (_width, _height);
        var folder = ScreenshotFiles.ResolveDirectory(_settings.Current);
        // The timestamp is read once, before the background work, and passed to TrySave.
        var stamp = _now();

        IsBusy = true;

        try
        {
            var (ok, path, error) = await Task.Run(() =>
            {
                // Encoding and the file write both run inside the Task.Run delegate; Report runs
                // after the await, outside it.
                var png = PngWriter.Encode(bgra.AsSpan(), width, height);
                return (ScreenshotFiles.TrySave(png, folder, stamp, out var p, out var e), p, e);
            });

            Report(ok, path, error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task SaveAsAsync()
    {
        if (_bgra is null || IsBusy)
        {
            return;
        }

        // The suggested name comes from the same clock. A null result, whether no chooser is set
        // or the user cancelled, returns before IsBusy is touched.
        var chosen = ChooseSavePath?.Invoke(ScreenshotFiles.FileName(_now()));
        if (chosen is null)
        {
            return;
        }

        var bgra = _bgra;
        var (width, height) = (_width, _height);

        IsBusy = true;

        try
        {
            var (ok, path, error) = await Task.Run(() =>
            {
                var png = PngWriter.Encode(bgra.AsSpan(), width, height);
                return (ScreenshotFiles.TrySaveAs(png, chosen, out var p, out var e), p, e);
            });

            Report(ok, path, error);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void Report(bool ok, string? path, string? error)
    {
        if (ok)
        {
            // On success the status shows the file name and its folder separately, while the
            // notification gets the full path.
            SetStatus("Saved " + System.IO.Path.GetFileName(path) + " to " +
                      System.IO.Path.GetDirectoryName(path), isError: false);
            Notify?.Invoke("Screenshot saved", path!);
        }
        else
        {
            SetStatus(error!, isError: true);
        }
    }

    private void SetStatus(string message, bool isError)
    {
        StatusMessage = message;
        StatusIsError = isError;
    }

    /// <summary>
    /// These casts hold because the constructor creates all four commands as RelayCommand.
    /// </summary>
    private void RaiseStates()
    {
        ((RelayCommand)CopyCommand).RaiseCanExecuteChanged();
        ((RelayCommand)SaveCommand).RaiseCanExecuteChanged();
        ((RelayCommand)SaveAsCommand).RaiseCanExecuteChanged();
        ((RelayCommand)RetakeCommand).RaiseCanExecuteChanged();
    }
}
