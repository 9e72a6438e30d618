/*
 * A palette color as stored in JSON: hex text, derived RGB and HSL strings, and a creation time.
 * From builds all three strings from one Rgb, and Normalize rebuilds them from Hex.
 */
using System;
using System.Text.Json.Serialization;

namespace ZenvaZa.Core.Colors;

public sealed class SavedColor
{
    [JsonPropertyName("hex")] public string Hex { get; set; } = string.Empty;
    [JsonPropertyName("rgb")] public string RgbText { get; set; } = string.Empty;
    [JsonPropertyName("hsl")] public string HslText { get; set; } = string.Empty;
    [JsonPropertyName("createdUtc")] public DateTime CreatedUtc { get; set; }

    public static SavedColor From(Rgb color, DateTime nowUtc) => new()
    {
        Hex = ColorFormats.ToHex(color),
        RgbText = ColorFormats.ToRgbString(color),
        HslText = ColorFormats.ToHslString(color),
        CreatedUtc = nowUtc
    };

    public bool Normalize()
    {
        // An unparseable hex returns false and leaves the entry unchanged; PaletteService then
        // drops it.
        if (!ColorFormats.TryParseHex(Hex, out var rgb)) return false;
        Hex = ColorFormats.ToHex(rgb);
        RgbText = ColorFormats.ToRgbString(rgb);
        HslText = ColorFormats.ToHslString(rgb);
        // Creation times that are unset, before 2000, or more than a day ahead are reset to now.
        if (CreatedUtc == default || CreatedUtc.Year < 2000 || CreatedUtc > DateTime.UtcNow.AddDays(1)) CreatedUtc = DateTime.UtcNow;
        return true;
    }

    /// <summary>
    /// Unparseable Hex yields the default Rgb.
    /// </summary>
    public Rgb ToRgb() => ColorFormats.TryParseHex(Hex, out var rgb) ? rgb : default;
}
