using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Layout;

namespace ZenvaZa.Core.Magnifier;

/// <summary>
/// A Size × Size BGRA frame centred on the pointer, with the colour of the pixel under it.
/// </summary>
public sealed record MagnifierSample(byte[] Bgra, int Size, PixelPoint Center, Rgb CenterColor);
