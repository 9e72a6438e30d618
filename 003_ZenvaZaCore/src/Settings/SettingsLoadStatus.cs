/*
 * How a settings or palette file load ended; PaletteService exposes it as LoadStatus.
 */
namespace ZenvaZa.Core.Settings;

public enum SettingsLoadStatus { Loaded, CreatedDefaults, RecoveredFromCorruption, ReadError }
