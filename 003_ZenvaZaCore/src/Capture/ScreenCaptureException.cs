/*
 * Exception for screen capture failures, carrying a message and an optional inner exception.
 */
using System;

namespace ZenvaZa.Core.Capture;

public sealed class ScreenCaptureException : Exception
{
    public ScreenCaptureException(string message, Exception? inner = null) : base(message, inner) { }
}
