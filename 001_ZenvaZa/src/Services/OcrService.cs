/*
 * Recognizes text in a PNG with Tesseract, using language models from a tessdata folder beside the
 * app unless another path is given. Recognize validates the image and the "+"-joined language
 * list, checks that the folder and every model exist, then runs a fresh LSTM-only engine and
 * returns trimmed text.
 */
using System.IO;
using Tesseract;

namespace ZenvaZa.Services;

internal sealed class OcrService
{
    private readonly string _dataPath;

    public OcrService(string? dataPath = null)
    {
        _dataPath = dataPath ?? Path.Combine(AppContext.BaseDirectory, "tessdata");
    }

    public string Recognize(byte[] pngBytes, string language)
    {
        if (pngBytes is null || pngBytes.Length == 0)
            throw new ArgumentException("The selected image is empty.", nameof(pngBytes));
        if (string.IsNullOrWhiteSpace(language))
            throw new ArgumentException("Select at least one OCR language.", nameof(language));

        // " eng + ENG+deu" becomes ["eng", "deu"]: entries are trimmed, empties dropped, and
        // case-insensitive duplicates keep their first spelling.
        var languages = language.Split('+', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Only ASCII letters, digits and underscores pass, so a code cannot put dots or path
        // separators into the model file name.
        if (languages.Length == 0 || languages.Any(code => code.Any(ch => !char.IsAsciiLetterOrDigit(ch) && ch != '_')))
            throw new ArgumentException("The selected OCR language configuration is invalid.", nameof(language));
        if (!Directory.Exists(_dataPath))
        {
            throw new DirectoryNotFoundException(
                $"The OCR language folder was not found: {_dataPath}. " +
                "Run tools\\Download-OcrModels.ps1 from the project folder, then rebuild the app.");
        }

        // Lists every missing model at once rather than stopping at the first.
        var missing = languages
            .Where(code => !File.Exists(Path.Combine(_dataPath, code + ".traineddata")))
            .ToArray();
        if (missing.Length > 0)
        {
            throw new FileNotFoundException(
                $"Missing OCR language model(s): {string.Join(", ", missing)}. " +
                "Run tools\\Download-OcrModels.ps1 from the project folder, then rebuild the app.");
        }

        // A new engine is created and disposed on every call.
        using var engine = new TesseractEngine(_dataPath, string.Join('+', languages), EngineMode.LstmOnly);
        engine.DefaultPageSegMode = PageSegMode.Auto;
        using var image = Pix.LoadFromMemory(pngBytes);
        using var page = engine.Process(image);
        var text = page.GetText()?.Trim();
        // Null or whitespace-only output becomes an empty string.
        return string.IsNullOrWhiteSpace(text) ? string.Empty : text;
    }
}
