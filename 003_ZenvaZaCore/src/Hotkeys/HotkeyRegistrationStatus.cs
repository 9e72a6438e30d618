/*
 * Outcome of registering one hotkey: registered, conflict, invalid, or failed.
 */
namespace ZenvaZa.Core.Hotkeys;

public enum HotkeyRegistrationStatus { Registered, Conflict, Invalid, Failed }
