/*
 * Holds a captured image as raw BGRA bytes plus its pixel size.
 */
namespace ZenvaZa.Services;

internal sealed record CapturedImage(byte[] Bgra, int Width, int Height);
