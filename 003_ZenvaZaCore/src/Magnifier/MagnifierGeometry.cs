using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.Magnifier;

/// <summary>
/// How many screen pixels the magnifier samples at a zoom, and the zoom steps.
/// </summary>
public static class MagnifierGeometry
{
    /// <summary>The height of the magnifier's view in MagnifierWindow.xaml, in DIPs.</summary>
    public const int ViewSize = 300;

    /// <summary>
    /// Enough pixels to fill the view at this zoom, made odd so one pixel sits in the centre.
    /// </summary>
    public static int SampleSize(int zoom)
    {
        var size = (ViewSize + zoom - 1) / Math.Max(1, zoom);
        return size % 2 == 0 ? size + 1 : size;
    }

    /// <summary>
    /// The next allowed zoom up (+1) or down (-1); the same value at either end.
    /// </summary>
    public static int Step(int zoom, int direction)
    {
        var zooms = AppSettings.AllowedMagnifierZooms;
        return direction > 0
            ? zooms.FirstOrDefault(z => z > zoom, zooms[^1])
            : zooms.LastOrDefault(z => z < zoom, zooms[0]);
    }
}
