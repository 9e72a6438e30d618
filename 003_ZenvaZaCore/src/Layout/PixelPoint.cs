namespace ZenvaZa.Core.Layout;

/// <summary>
/// A point in physical screen pixels; negative values are normal left of or above the primary
/// monitor.
/// </summary>
public readonly record struct PixelPoint(int X, int Y);
