using System.Windows;
using System.Windows.Threading;
using ZenvaZa.Core;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Logging;
using ZenvaZa.Core.Settings;
using ZenvaZa.Services;

namespace ZenvaZa;

/// <summary>
/// Loads the stored data, creates the services and hands them to the shell, which owns the
/// windows, the tray icon and the shortcuts. The app keeps running in the tray while no window is
/// open, so it shuts down only through the shell's Exit.
/// </summary>
public partial class App
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnDispatcherUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += (_, args) => FileLog.Error("Unhandled exception.", args.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, args) => FileLog.Error("Unobserved task exception.", args.Exception);

        var settings = new SettingsService(AppPaths.SettingsFile);
        settings.Load();
        var palettes = new PaletteService(AppPaths.PalettesFile);
        palettes.Load();
        var history = new ColorHistoryService(AppPaths.ColorHistoryFile, settings);
        history.Load();

        var shell = new ShellController(settings, palettes, history, new ClipboardService(), new ScreenCaptureService(),
            new HotkeyService(), new WindowPlacementService());
        // Windows starts the app with --startup from the Run entry; the user may want it to wait in
        // the tray then.
        shell.Start(showMainWindow: !(e.Args.Contains("--startup") && settings.Current.StartHiddenOnLogin));
    }

    /// <summary>One failing handler is logged and the tray app goes on.</summary>
    private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        FileLog.Error("Unhandled exception on the UI thread.", e.Exception);
        e.Handled = true;
    }
}
