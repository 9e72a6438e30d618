/*
 * Declares capture of the whole virtual screen or one region as pixel snapshots, and exposes the
 * virtual screen's bounds.
 */
using ZenvaZa.Core.Layout;

namespace ZenvaZa.Core.Capture;

public interface IScreenCaptureService
{
    ScreenSnapshot CaptureVirtualScreen();
    PixelRect VirtualBounds { get; }
    ScreenSnapshot CaptureRegion(PixelRect region);
}
