namespace ZenvaZa.Core.Tools;

/// <summary>
/// One tool of the main window's grid. The id is also the tool's shortcut action id.
/// </summary>
public sealed record ToolDefinition(string Id, string Name, string Description);

/// <summary>
/// The tools the app has controllers for, in the order the main window shows them.
/// </summary>
public static class ToolCatalog
{
    public static IReadOnlyList<ToolDefinition> All { get; } = new[]
    {
        new ToolDefinition("color-picker", "Color Picker", "Pick any pixel's color and copy it as HEX, RGB or HSL."),
        new ToolDefinition("magnifier", "Magnifier", "Zoom in on the pixels around the pointer."),
        new ToolDefinition("screenshot", "Screenshot", "Capture the whole screen, then copy or save it."),
        new ToolDefinition("ruler", "Screen Ruler", "Measure any area of the screen in pixels."),
        new ToolDefinition("ocr", "OCR Text Capture", "Select an area and copy the text in it.")
    };
}
