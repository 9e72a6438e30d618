/*
 * Declares settings kept in a file: loading, changes applied through a mutate callback, reset, and
 * the last load and save outcomes.
 */
using System;

namespace ZenvaZa.Core.Settings;

public interface ISettingsService
{
    AppSettings Current { get; }
    string FilePath { get; }
    SettingsLoadResult LastLoadResult { get; }
    string? LastSaveError { get; }
    event EventHandler? SettingsChanged;
    SettingsLoadResult Load();
    bool Update(Action<AppSettings> mutate);
    bool Reset();
}
