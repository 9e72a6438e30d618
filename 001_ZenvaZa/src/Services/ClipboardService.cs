using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenvaZa.Core.Capture;
using ZenvaZa.Core.Logging;

namespace ZenvaZa.Services;

/// <summary>
/// System clipboard writer: WPF's <see cref="Clipboard"/>, which fills the standard bitmap
/// formats (CF_DIB, CF_DIBV5, CF_BITMAP) from one frozen image, and its text method by the same
/// route. It needs an STA thread.
/// </summary>
internal sealed class ClipboardService : IClipboardService
{
    /// <summary>
    /// Six attempts with 40 ms between them means at most five waits, 200 ms in total.
    /// </summary>
    private const int Attempts = 6;
    private const int DelayMilliseconds = 40;

    public bool TrySetText(string text, out string error)
    {
        return Try(() => Clipboard.SetText(text), out error);
    }

    public bool TrySetImage(byte[] bgra, int width, int height, out string error)
    {
        BitmapSource image;
        try
        {
            // Stride is four bytes per Bgr32 pixel. Width, height and buffer length that don't
            // agree make Create throw, which the catch below turns into an error message.
            image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, bgra, width * 4);
            image.Freeze();
        }
        catch (Exception exception) when (exception is ArgumentException or OutOfMemoryException or InvalidOperationException)
        {
            FileLog.Warn("Could not build the clipboard image.", exception);
            error = "The screenshot is too large to place on the clipboard. Save it as a file instead.";
            return false;
        }

        // The frozen image is captured by the retry lambda, so every attempt reuses the same
        // bitmap.
        return Try(() => Clipboard.SetImage(image), out error);
    }

    private static bool Try(Action action, out string error)
    {
        for (int attempt = 1; attempt <= Attempts; attempt++)
        {
            try
            {
                action();
                error = null;
                return true;
            }
            catch (Exception exception) when (exception is COMException or ExternalException)
            {
                // 0x800401D0 CLIPBRD_E_CANT_OPEN and 0x800401D3 CLIPBRD_E_CANT_EMPTY: another
                // application holds the clipboard for that instant.
                if (attempt == Attempts)
                {
                    // Only the final failure is logged; earlier busy-clipboard errors are retried
                    // silently.
                    FileLog.Warn("Clipboard unavailable.", exception);
                    break;
                }

                // This blocks the calling thread, which must be STA for the clipboard.
                Thread.Sleep(DelayMilliseconds);
            }
        }

        // Reached only after every attempt has failed on a COM or external error.
        error = "The clipboard is in use by another application. Try again in a moment.";
        return false;
    }
}
