/*
 * Declares hotkey registration keyed by action id. It exposes per-action results in Status, events
 * for presses and status changes, and bulk suspend, resume and unregister operations.
 */
using System;
using System.Collections.Generic;
using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.Hotkeys;

public interface IHotkeyService
{
    event EventHandler<HotkeyPressedEventArgs>? HotkeyPressed;
    event EventHandler? StatusChanged;
    IReadOnlyDictionary<string, HotkeyRegistrationResult> Status { get; }
    HotkeyRegistrationResult Register(string actionId, HotkeyGesture gesture);
    void Unregister(string actionId);
    void SuspendAll();
    void ResumeAll();
    void UnregisterAll();
}
