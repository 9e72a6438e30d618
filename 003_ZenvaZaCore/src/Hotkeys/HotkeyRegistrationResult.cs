namespace ZenvaZa.Core.Hotkeys;

/// <summary>
/// The outcome of registering one action's shortcut, with a sentence the user can act on.
/// </summary>
public sealed class HotkeyRegistrationResult
{
    private HotkeyRegistrationResult(string actionId, HotkeyGesture gesture, HotkeyRegistrationStatus status, int error)
    {
        ActionId = actionId;
        Gesture = gesture;
        Status = status;
        Error = error;
    }

    public string ActionId { get; }

    public HotkeyGesture Gesture { get; }

    public HotkeyRegistrationStatus Status { get; }

    /// <summary>The Win32 error code of a failed registration; 0 otherwise.</summary>
    public int Error { get; }

    public bool IsSuccess => Status == HotkeyRegistrationStatus.Registered;

    public string Message => Status switch
    {
        HotkeyRegistrationStatus.Registered => $"{Gesture} is active.",
        HotkeyRegistrationStatus.Conflict => $"{Gesture} is already used by another application. Choose another shortcut for {HotkeyActions.DisplayName(ActionId)}.",
        HotkeyRegistrationStatus.Invalid => $"The shortcut for {HotkeyActions.DisplayName(ActionId)} is not valid.",
        _ => $"{Gesture} could not be registered (error {Error})."
    };

    public static HotkeyRegistrationResult Success(string actionId, HotkeyGesture gesture) => new(actionId, gesture, HotkeyRegistrationStatus.Registered, 0);

    public static HotkeyRegistrationResult Invalid(string actionId, HotkeyGesture gesture) => new(actionId, gesture, HotkeyRegistrationStatus.Invalid, 0);

    public static HotkeyRegistrationResult Conflict(string actionId, HotkeyGesture gesture, int error) => new(actionId, gesture, HotkeyRegistrationStatus.Conflict, error);

    public static HotkeyRegistrationResult Failed(string actionId, HotkeyGesture gesture, int error) => new(actionId, gesture, HotkeyRegistrationStatus.Failed, error);
}

/// <summary>Names the action whose global shortcut was pressed.</summary>
public sealed class HotkeyPressedEventArgs : EventArgs
{
    public HotkeyPressedEventArgs(string actionId) => ActionId = actionId;

    public string ActionId { get; }
}
