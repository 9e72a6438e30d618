namespace ZenvaZa.Core.Colors;

/// <summary>
/// An opaque 8-bit colour, the unit every picker, palette and history entry works in.
/// </summary>
public readonly record struct Rgb(byte R, byte G, byte B);
