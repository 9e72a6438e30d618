/*
 * Combinable modifier-key flags for hotkeys, with one bit per key.
 */
using System;

namespace ZenvaZa.Core.Hotkeys;

[Flags]
public enum HotkeyModifiers
{
    None = 0,
    Alt = 0x0001,
    Control = 0x0002,
    Shift = 0x0004,
    Win = 0x0008
}
