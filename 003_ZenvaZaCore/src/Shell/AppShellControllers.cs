/*
 * Declares the shell contracts: main window and tool control, tray notifications, run-at-startup
 * toggling with a change event and result, and capture of a diagnostics snapshot.
 */
using System;
namespace ZenvaZa.Core.Shell;

public interface IShellController
{
    bool IsMainWindowVisible { get; }
    void ShowMainWindow();
    void HideMainWindow();
    void ToggleMainWindow();
    void OpenSettings();
    void OpenPalettes();
    void ActivateTool(string toolId);
    void Exit();
}

public interface ITrayService { void ShowNotification(string title, string message); }

public interface IStartupService
{
    bool IsEnabled { get; }
    event EventHandler? StateChanged;
    StartupChangeResult SetEnabled(bool enabled);
}

public interface IDiagnosticsProvider { DiagnosticsSnapshot Capture(); }
