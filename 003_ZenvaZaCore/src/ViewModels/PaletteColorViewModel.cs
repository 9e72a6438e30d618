using System.Windows.Input;
using ZenvaZa.Core.Colors;
using ZenvaZa.Core.Mvvm;

namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// One swatch in a palette's grid: click copies the HEX, the small button removes it.
/// </summary>
public sealed class PaletteColorViewModel
{
    public PaletteColorViewModel(string hex, System.Action<string> copy, System.Action<string> remove)
    {
        Hex = hex;
        // The lambdas capture the hex string given here, so copy and remove always act on this
        // swatch's value even if the grid is rebuilt.
        CopyCommand = new RelayCommand(() => copy(hex));
        RemoveCommand = new RelayCommand(() => remove(hex));
    }

    public string Hex { get; }

    /// <summary>Shown on hover, e.g. "#FF3366 - click to copy".</summary>
    public string ToolTipText => $"{Hex} - click to copy";

    public ICommand CopyCommand { get; }

    public ICommand RemoveCommand { get; }
}
