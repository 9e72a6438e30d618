namespace ZenvaZa.Core.Hotkeys;

/// <summary>
/// A global shortcut as RegisterHotKey takes it: modifier flags and a Win32 virtual-key code.
/// Its text form is "Ctrl+Alt+C": letters, digits and F1 to F24, with at least one modifier.
/// </summary>
public readonly record struct HotkeyGesture(HotkeyModifiers Modifiers, uint VirtualKey)
{
    private const uint KeyF1 = 0x70;
    private const uint KeyF24 = 0x87;

    /// <summary>
    /// A plain key would swallow ordinary typing in every application, so one modifier is
    /// required.
    /// </summary>
    public bool IsValid =>
        Modifiers != HotkeyModifiers.None
        && (Modifiers & ~(HotkeyModifiers.Alt | HotkeyModifiers.Control | HotkeyModifiers.Shift | HotkeyModifiers.Win)) == 0
        && KeyName(VirtualKey) is not null;

    public static bool TryParse(string? text, out HotkeyGesture gesture)
    {
        gesture = default;
        var modifiers = HotkeyModifiers.None;
        uint? key = null;
        foreach (var part in (text ?? string.Empty).Split('+', StringSplitOptions.TrimEntries))
        {
            var modifier = part.ToLowerInvariant() switch
            {
                "ctrl" or "control" => HotkeyModifiers.Control,
                "alt" => HotkeyModifiers.Alt,
                "shift" => HotkeyModifiers.Shift,
                "win" or "windows" => HotkeyModifiers.Win,
                _ => HotkeyModifiers.None
            };
            if (modifier != HotkeyModifiers.None)
            {
                modifiers |= modifier;
            }
            else if (key is null && KeyCode(part.ToUpperInvariant()) is { } code)
            {
                key = code;
            }
            else
            {
                return false;
            }
        }

        gesture = new HotkeyGesture(modifiers, key ?? 0);
        return gesture.IsValid;
    }

    /// <summary>The text form TryParse reads; empty for an invalid gesture.</summary>
    public override string ToString()
    {
        if (!IsValid)
        {
            return string.Empty;
        }

        var parts = new List<string>();
        if (Modifiers.HasFlag(HotkeyModifiers.Control)) parts.Add("Ctrl");
        if (Modifiers.HasFlag(HotkeyModifiers.Alt)) parts.Add("Alt");
        if (Modifiers.HasFlag(HotkeyModifiers.Shift)) parts.Add("Shift");
        if (Modifiers.HasFlag(HotkeyModifiers.Win)) parts.Add("Win");
        parts.Add(KeyName(VirtualKey)!);
        return string.Join("+", parts);
    }

    /// <summary>Letters and digits share their ASCII codes with their virtual keys.</summary>
    private static uint? KeyCode(string name)
    {
        if (name.Length == 1 && char.IsAsciiLetterOrDigit(name[0]))
        {
            return name[0];
        }

        return name.Length > 1 && name[0] == 'F' && int.TryParse(name[1..], out var n) && n is >= 1 and <= 24 && name[1] != '0'
            ? KeyF1 + (uint)(n - 1)
            : null;
    }

    private static string? KeyName(uint key) => key switch
    {
        >= 'A' and <= 'Z' or >= '0' and <= '9' => ((char)key).ToString(),
        >= KeyF1 and <= KeyF24 => "F" + (key - KeyF1 + 1),
        _ => null
    };
}
