// Stands in for pdftron.PDF.Tools.SelectionHelper, the WPF Tools layer's wrapper of one selected
// annotation (as customised for this program). It keeps the annotation's style values.
using System.Windows.Media;

namespace pdftron.PDF.Tools;

/// <summary>
/// One selected annotation and its style: line colour and thickness, fill colour, font size and
/// opacity.
/// </summary>
public class SelectionHelper
{
    public SelectionHelper(Annot annot, SolidColorBrush lineColor, double lineThickness, SolidColorBrush fillColor, double fontSize, double opacity)
    {
        Annot = annot;
        LineColor = lineColor;
        LineThickness = lineThickness;
        FillColor = fillColor;
        FontSize = fontSize;
        Opacity = opacity;
    }

    public Annot Annot { get; }

    public SolidColorBrush LineColor { get; set; }

    public double LineThickness { get; set; }

    public SolidColorBrush FillColor { get; set; }

    public double FontSize { get; set; }

    public double Opacity { get; }

    /// <summary>
    /// Would stamp the annotation's modified date; the stand-in's annotations keep no date.
    /// </summary>
    public void UpdateDate()
    {
    }
}
