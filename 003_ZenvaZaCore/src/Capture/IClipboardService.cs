/*
 * Declares clipboard writes for text and BGRA pixel buffers, returning failures as an error
 * string.
 */
namespace ZenvaZa.Core.Capture;

public interface IClipboardService
{
    bool TrySetText(string text, out string error);
    bool TrySetImage(byte[] bgra, int width, int height, out string error);
}
