namespace ZenvaZa.Core.ViewModels;

/// <summary>
/// One line of the shortcuts table. Immutable, so it never needs to notify.
/// </summary>
public sealed record ShortcutRow(string ActionId, string Name, string Shortcut, string Note);
