using ZenvaZa.Core.Layout;

namespace ZenvaZa.Core.Ruler;

/// <summary>
/// The ruler's measurements as the overlay label shows them and Copy puts them on the clipboard.
/// </summary>
public static class RulerText
{
    /// <summary>For example "320 × 240 px".</summary>
    public static string Size(PixelRect rect) => $"{rect.Width} × {rect.Height} px";

    /// <summary>For example "X 100, Y -20": the top-left corner in screen pixels.</summary>
    public static string Position(PixelRect rect) => $"X {rect.X}, Y {rect.Y}";

    public static string ToClipboard(PixelRect rect) => $"{Size(rect)} at {Position(rect)}";
}
