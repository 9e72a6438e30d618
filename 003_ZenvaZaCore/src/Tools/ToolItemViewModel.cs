using System.Windows.Input;
using ZenvaZa.Core.Mvvm;
using ZenvaZa.Core.Settings;

namespace ZenvaZa.Core.Tools;

/// <summary>
/// One tile of the main window's tool grid. The shortcut text is read from the settings it is
/// given, so the main window calls Refresh when the settings change.
/// </summary>
public sealed class ToolItemViewModel : ObservableObject
{
    private readonly ToolDefinition _tool;
    private AppSettings _settings;

    public ToolItemViewModel(ToolDefinition tool, AppSettings settings, Action<string> activate)
    {
        _tool = tool;
        _settings = settings;
        ActivateCommand = new RelayCommand(() => activate(tool.Id));
    }

    public string Id => _tool.Id;

    public string Name => _tool.Name;

    public string Description => _tool.Description;

    public string ShortcutText => _settings.GetHotkey(_tool.Id).ToString();

    public ICommand ActivateCommand { get; }

    public void Refresh(AppSettings settings)
    {
        _settings = settings;
        OnPropertyChanged(nameof(ShortcutText));
    }
}
