using System.Windows.Input;
using ZenvaZa.Core.Mvvm;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// One item in the sidebar's recent-colors rail: click copies the HEX, the small
/// button removes it from the history.
/// </summary>
public sealed class RecentColorViewModel
{
    /// <summary>
    /// The lambdas capture the hex string given here, so copy and remove act on this item's value
    /// even after the rail is rebuilt.
    /// </summary>
    public RecentColorViewModel(string hex, System.Action<string> copy, System.Action<string> remove)
    {
        Hex = hex;
        CopyCommand = new RelayCommand(() => copy(hex));
        RemoveCommand = new RelayCommand(() => remove(hex));
    }

    public string Hex { get; }

    /// <summary>Shown on hover, e.g. "#FF3366 - click to copy".</summary>
    public string ToolTipText => $"{Hex} - click to copy";

    public ICommand CopyCommand { get; }

    public ICommand RemoveCommand { get; }
}
