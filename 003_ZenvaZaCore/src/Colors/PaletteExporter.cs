using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZenvaZa.Core.Colors;

/// <summary>
/// Palette names in their stored form, and the JSON and CSS files a palette is exported to.
/// The JSON export is the one format Import reads back.
/// </summary>
public static class PaletteExporter
{
    public const int MaxNameLength = 40;
    public const int MaxColors = 256;

    /// <summary>
    /// Trimmed, without control characters and at most 40 characters, which is what
    /// PaletteService.Truncate assumes when it appends a number.
    /// </summary>
    public static string Sanitize(string? name)
    {
        var cleaned = new string((name ?? string.Empty).Where(c => !char.IsControl(c)).ToArray()).Trim();
        return cleaned.Length <= MaxNameLength ? cleaned : cleaned[..MaxNameLength].TrimEnd();
    }

    /// <summary>
    /// Lower-case ASCII letters and digits joined by single dashes: "My Blues" gives "my-blues".
    /// A name with nothing usable gives "palette".
    /// </summary>
    public static string Slug(string? name)
    {
        var builder = new StringBuilder();
        foreach (var c in Sanitize(name).ToLowerInvariant())
        {
            if (char.IsAsciiLetterOrDigit(c))
            {
                builder.Append(c);
            }
            else if (builder.Length > 0 && builder[^1] != '-')
            {
                builder.Append('-');
            }
        }

        var slug = builder.ToString().Trim('-');
        return slug.Length == 0 ? "palette" : slug;
    }

    public static string ToJson(Palette palette)
    {
        var colors = new JsonArray(palette.Colors.Select(c => (JsonNode?)JsonValue.Create(c.Hex)).ToArray());
        return new JsonObject { ["name"] = palette.Name, ["colors"] = colors }
            .ToJsonString(new JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// One custom property per colour under :root, named after the palette: --my-blues-1 and so on.
    /// </summary>
    public static string ToCss(Palette palette)
    {
        var slug = Slug(palette.Name);
        var builder = new StringBuilder();
        builder.Append("/* ").Append(palette.Name.Replace("*/", string.Empty)).AppendLine(" */");
        builder.AppendLine(":root {");
        for (var i = 0; i < palette.Colors.Count; i++)
        {
            builder.Append("  --").Append(slug).Append('-').Append(i + 1).Append(": ").Append(palette.Colors[i].Hex).AppendLine(";");
        }

        builder.AppendLine("}");
        return builder.ToString();
    }

    /// <summary>
    /// Reads a file written by ToJson. Colours are normalised like stored ones: invalid entries and
    /// repeats are dropped and at most 256 kept. The problem text is shown to the user.
    /// </summary>
    public static bool TryImport(string text, out Palette? palette, out string problem)
    {
        palette = null;
        problem = string.Empty;
        JsonNode? root;
        try
        {
            root = JsonNode.Parse(text, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        }
        catch (JsonException)
        {
            problem = "the file is not valid JSON.";
            return false;
        }

        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var colors = new List<SavedColor>();
        if (root is JsonObject obj && obj["colors"] is JsonArray array)
        {
            foreach (var item in array)
            {
                var color = new SavedColor { Hex = item is JsonValue value && value.TryGetValue(out string? hex) ? hex : string.Empty };
                if (color.Normalize() && seen.Add(color.Hex) && colors.Count < MaxColors)
                {
                    colors.Add(color);
                }
            }
        }

        if (colors.Count == 0)
        {
            problem = "the file holds no valid colors.";
            return false;
        }

        var name = root!["name"] is JsonValue nameValue && nameValue.TryGetValue(out string? n) ? n : null;
        var now = DateTime.UtcNow;
        palette = new Palette { Name = Sanitize(name), CreatedUtc = now, ModifiedUtc = now, Colors = colors };
        return true;
    }
}
