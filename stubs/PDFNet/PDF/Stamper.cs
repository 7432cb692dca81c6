// Stands in for pdftron.PDF.Stamper: writes a text on chosen pages, placed by an alignment and an
// offset from the aligned edges, drawn with PDFsharp's XGraphics.
using PdfSharp.Drawing;

namespace pdftron.PDF;

public class Stamper : IDisposable
{
    public enum SizeType
    {
        e_relative_scale = 1
    }

    public enum TextAlignment
    {
        e_align_center = 0
    }

    public enum HorizontalAlignment
    {
        e_horizontal_left = -1,
        e_horizontal_center = 0,
        e_horizontal_right = 1
    }

    public enum VerticalAlignment
    {
        e_vertical_bottom = -1,
        e_vertical_top = 1
    }

    private readonly double _size;
    private string _fontFamily = FontResolver.DefaultFace;
    private XColor _color = XColors.Black;
    private bool _asBackground;
    private HorizontalAlignment _horizontal = HorizontalAlignment.e_horizontal_center;
    private VerticalAlignment _vertical = VerticalAlignment.e_vertical_top;
    private double _x;
    private double _y;

    /// <summary>
    /// The relative scale is a share of the page width for the text height, as the callers' 0.025
    /// (about 15 points on a Letter page).
    /// </summary>
    public Stamper(SizeType size_type, double a, double b)
    {
        _size = a;
    }

    public void SetFont(Font font) => _fontFamily = font.FamilyName;

    public void SetFontColor(ColorPt color)
    {
        _color = XColor.FromArgb((int)Math.Round(color.X * 255), (int)Math.Round(color.Y * 255), (int)Math.Round(color.Z * 255));
    }

    /// <summary>
    /// Aligns the lines of a text of several lines; the stamps here are one line.
    /// </summary>
    public void SetTextAlignment(TextAlignment align)
    {
    }

    public void SetAsBackground(bool background) => _asBackground = background;

    public void SetAlignment(HorizontalAlignment horizontal_alignment, VerticalAlignment vertical_alignment)
    {
        _horizontal = horizontal_alignment;
        _vertical = vertical_alignment;
    }

    /// <summary>
    /// Points from the aligned edges (from the middle for the centre).
    /// </summary>
    public void SetPosition(double horizontal_distance, double vertical_distance)
    {
        _x = horizontal_distance;
        _y = vertical_distance;
    }

    public void StampText(PDFDoc doc, string src_txt, PageSet dest_pages)
    {
        PDFNet.EnsureInitialized();
        foreach (var pageNumber in dest_pages.Pages)
        {
            var page = doc.GetPage(pageNumber).PdfPage;
            var width = page.Width.Point;
            var height = page.Height.Point;
            var font = new XFont(_fontFamily, _size * width);
            using (var gfx = XGraphics.FromPdfPage(page, _asBackground ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append))
            {
                var textSize = gfx.MeasureString(src_txt, font);
                var x = _horizontal switch
                {
                    HorizontalAlignment.e_horizontal_left => _x,
                    HorizontalAlignment.e_horizontal_right => width - _x - textSize.Width,
                    _ => (width - textSize.Width) / 2 + _x
                };
                var y = _vertical == VerticalAlignment.e_vertical_top ? _y : height - _y - textSize.Height;
                gfx.DrawString(src_txt, font, new XSolidBrush(_color), new XRect(x, y, textSize.Width, textSize.Height), XStringFormats.TopLeft);
            }
            doc.Changed();
        }
    }

    /// <summary>
    /// Holds nothing native here.
    /// </summary>
    public void Dispose()
    {
    }
}
