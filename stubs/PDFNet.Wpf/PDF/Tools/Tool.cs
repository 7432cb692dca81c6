// Stands in for pdftron.PDF.Tools.Tool, the WPF Tools layer's current tool (as customised for this
// program): which tool is on and the style new annotations get.
using System.Windows.Media;

namespace pdftron.PDF.Tools;

/// <summary>
/// The tool that <see cref="ToolManager"/> has on, with the style it gives new annotations.
/// </summary>
public class Tool
{
    public Tool(ToolManager.ToolType type, SolidColorBrush lineColor = null, double lineThickness = 0, SolidColorBrush fillColor = null,
        double fontSize = 0)
    {
        Type = type;
        LineColor = lineColor;
        LineThickness = lineThickness;
        FillColor = fillColor;
        FontSize = fontSize;
        // A see-through colour (alpha below 255) draws see-through ink, as a free highlighter does.
        Opacity = lineColor == null ? 1 : lineColor.Color.A / 255.0;
    }

    public ToolManager.ToolType Type { get; }

    public SolidColorBrush LineColor { get; }

    public double LineThickness { get; }

    public SolidColorBrush FillColor { get; }

    public double FontSize { get; }

    public double Opacity { get; }
}
