using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Interop;
using ZenvaZa.Core.Hotkeys;
using ZenvaZa.Core.Logging;
using ZenvaZa.Native;

namespace ZenvaZa.Services;

/// <summary>
/// Global shortcuts via the Win32 <c>RegisterHotKey</c> API, delivered through a hidden
/// message-only window. The window is created with <c>HWND_MESSAGE</c> as its parent: it
/// receives messages but never appears in the taskbar, Alt+Tab or on any monitor.
/// </summary>
internal sealed class HotkeyService : IHotkeyService, IDisposable
{
    /// <summary>Presses of the same shortcut closer together than this are ignored.</summary>
    private const long DebounceMilliseconds = 150;

    /// <summary>
    /// _idToAction holds only the ids of active OS registrations. WndProc uses it to route
    /// WM_HOTKEY to an action.
    /// </summary>
    private readonly Dictionary<string, Binding> _bindings = new();
    private readonly Dictionary<int, string> _idToAction = new();
    private readonly Dictionary<string, HotkeyRegistrationResult> _status = new();
    /// <summary>
    /// Stores the last accepted press per action, for the debounce.
    /// </summary>
    private readonly Dictionary<string, long> _lastFired = new();
    private readonly HwndSource _source;
    private readonly ReadOnlyDictionary<string, HotkeyRegistrationResult> _statusView;

    /// <summary>
    /// Every registration attempt takes a new id, whether it succeeds or not, so an id is never
    /// used twice.
    /// </summary>
    private int _nextId = 18176;
    private bool _suspended;
    private bool _disposed;

    public HotkeyService()
    {
        _statusView = new ReadOnlyDictionary<string, HotkeyRegistrationResult>(_status);

        // This window exists only to receive WM_HOTKEY, so it has zero size and no style.
        var parameters = new HwndSourceParameters("ZenvaZa.HotkeyWindow")
        {
            ParentWindow = NativeMethods.HWND_MESSAGE,
            Width = 0,
            Height = 0,
            WindowStyle = 0
        };

        _source = new HwndSource(parameters);
        _source.AddHook(WndProc);
    }

    public event EventHandler<HotkeyPressedEventArgs>? HotkeyPressed;
    public event EventHandler? StatusChanged;

    public IReadOnlyDictionary<string, HotkeyRegistrationResult> Status => _statusView;

    public HotkeyRegistrationResult Register(string actionId, HotkeyGesture gesture)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        if (!gesture.IsValid)
        {
            return HotkeyRegistrationResult.Invalid(actionId, gesture);
        }

        // While suspended, the binding is only recorded; ResumeAll registers it with Windows.
        if (_suspended)
        {
            _bindings[actionId] = new Binding { Gesture = gesture };
            return HotkeyRegistrationResult.Success(actionId, gesture);
        }

        // existing is null when the action was never bound. It is inactive while bindings are
        // suspended.
        _bindings.TryGetValue(actionId, out var existing);

        // Re-applying the same gesture is a pure settings refresh. It must not unregister
        // and re-register the shortcut: the brief window in between would make this
        // application's own hotkey report itself as unavailable.
        if (existing is { Active: true } && existing.Gesture == gesture)
        {
            return HotkeyRegistrationResult.Success(actionId, gesture);
        }

        var id = _nextId++;

        if (!TryRegisterWithOs(id, gesture, out var error))
        {
            // 1409 (ERROR_HOTKEY_ALREADY_REGISTERED) means another registration owns this
            // combination; any other error is a plain failure. Leave the existing binding
            // untouched, in either case.
            var failure = error == NativeMethods.ERROR_HOTKEY_ALREADY_REGISTERED
                ? HotkeyRegistrationResult.Conflict(actionId, gesture, error)
                : HotkeyRegistrationResult.Failed(actionId, gesture, error);

            FileLog.Warn($"Shortcut {gesture} for '{actionId}' could not be registered (error {error}).");

            // Keep whatever is currently bound visibly intact: when replacing an active
            // binding, its status entry must keep reporting its own success. Only record
            // the failure when nothing is bound for this action at all.
            if (existing is null)
            {
                SetStatus(actionId, failure);
            }

            return failure;
        }

        // The old registration is released only after the new one succeeds. An inactive binding
        // has no OS registration to release.
        if (existing is { Active: true })
        {
            // The new gesture is confirmed available, so the old one can go.
            NativeMethods.UnregisterHotKey(_source.Handle, existing.Id);
            _idToAction.Remove(existing.Id);
        }

        _bindings[actionId] = new Binding { Id = id, Gesture = gesture, Active = true };
        _idToAction[id] = actionId;

        var result = HotkeyRegistrationResult.Success(actionId, gesture);
        SetStatus(actionId, result);
        return result;
    }

    public void Unregister(string actionId)
    {
        // An inactive binding holds no OS registration, so there is nothing to unregister.
        if (_bindings.Remove(actionId, out var binding) && binding.Active)
        {
            NativeMethods.UnregisterHotKey(_source.Handle, binding.Id);
            _idToAction.Remove(binding.Id);
        }

        // StatusChanged fires only if a status entry was actually removed.
        if (_status.Remove(actionId))
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void SuspendAll()
    {
        if (_disposed || _suspended)
        {
            return;
        }

        // Bindings are kept and only marked inactive, so ResumeAll can re-register the same
        // gestures. Status is left untouched while suspended.
        _suspended = true;

        foreach (var binding in _bindings.Values)
        {
            if (!binding.Active)
            {
                continue;
            }

            NativeMethods.UnregisterHotKey(_source.Handle, binding.Id);
            _idToAction.Remove(binding.Id);
            binding.Active = false;
        }
    }

    public void ResumeAll()
    {
        if (_disposed || !_suspended)
        {
            return;
        }

        _suspended = false;
        var changed = false;

        // Only inactive bindings are retried. A binding that fails stays in _bindings as inactive,
        // with a Conflict or Failed status.
        foreach (var (actionId, binding) in _bindings)
        {
            if (binding.Active)
            {
                continue;
            }

            // A fresh id each time so a late WM_HOTKEY for the old registration, if one is
            // still in flight, cannot be mistaken for this one.
            var id = _nextId++;

            if (TryRegisterWithOs(id, binding.Gesture, out var error))
            {
                binding.Id = id;
                binding.Active = true;
                _idToAction[id] = actionId;
                _status[actionId] = HotkeyRegistrationResult.Success(actionId, binding.Gesture);
            }
            else
            {
                // Another application may have taken the combination while it was suspended.
                _status[actionId] = error == NativeMethods.ERROR_HOTKEY_ALREADY_REGISTERED
                    ? HotkeyRegistrationResult.Conflict(actionId, binding.Gesture, error)
                    : HotkeyRegistrationResult.Failed(actionId, binding.Gesture, error);
            }

            changed = true;
        }

        if (changed)
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void UnregisterAll()
    {
        foreach (var binding in _bindings.Values)
        {
            if (binding.Active)
            {
                NativeMethods.UnregisterHotKey(_source.Handle, binding.Id);
            }
        }

        _bindings.Clear();
        _idToAction.Clear();
        _status.Clear();
        // This clears suspension, so ResumeAll does nothing until SuspendAll is called again.
        _suspended = false;

        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // UnregisterHotKey needs the window handle, so the hotkeys are released before the window
        // is unhooked and disposed.
        UnregisterAll();
        _disposed = true;

        _source.RemoveHook(WndProc);
        _source.Dispose();
    }

    private bool TryRegisterWithOs(int id, HotkeyGesture gesture, out int error)
    {
        var registered = NativeMethods.RegisterHotKey(
            _source.Handle,
            id,
            (uint)gesture.Modifiers | NativeMethods.MOD_NOREPEAT,
            gesture.VirtualKey);

        // The parameterless Win32Exception picks up the last Win32 error, so it is read straight
        // after the failed call.
        error = registered ? 0 : new Win32Exception().NativeErrorCode;
        return registered;
    }

    private void SetStatus(string actionId, HotkeyRegistrationResult result)
    {
        _status[actionId] = result;
        StatusChanged?.Invoke(this, EventArgs.Empty);
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg != NativeMethods.WM_HOTKEY)
        {
            return nint.Zero;
        }

        try
        {
            // wParam carries the id given to RegisterHotKey. Ids no longer in the map are left
            // unhandled.
            if (_idToAction.TryGetValue(wParam.ToInt32(), out var actionId))
            {
                handled = true;

                var now = Environment.TickCount64;
                // Example: a press at 1000 ms fires, one at 1100 ms is dropped because 100 < 150,
                // and one at 1150 ms fires. Dropped presses do not move the reference time.
                if (_lastFired.TryGetValue(actionId, out var last) && now - last < DebounceMilliseconds)
                {
                    return nint.Zero;
                }

                _lastFired[actionId] = now;
                HotkeyPressed?.Invoke(this, new HotkeyPressedEventArgs(actionId));
            }
        }
        catch (Exception exception)
        {
            // Exceptions from HotkeyPressed handlers are logged and never leave the window
            // procedure.
            FileLog.Error("Error while handling a global shortcut.", exception);
        }

        return nint.Zero;
    }

    private sealed class Binding
    {
        public int Id;
        public HotkeyGesture Gesture;
        public bool Active;
    }
}
