// Stands in for pdftron.PDF.PDFDraw: renders a page to a picture file, handing on to PDFtoImage
// (PDFium and SkiaSharp).
using PDFtoImage;

namespace pdftron.PDF;

public class PDFDraw : IDisposable
{
    private readonly double _dpi;

    public PDFDraw(double dpi)
    {
        _dpi = dpi;
    }

    /// <summary>
    /// format is "PNG" or "JPEG" (also "JPG"); the page is drawn on white.
    /// </summary>
    public void Export(Page page, string filename, string format)
    {
        var options = new RenderOptions { Dpi = (int)Math.Round(_dpi), WithAnnotations = true };
        var pdf = page.Doc.GetBytes();
        var index = page.GetIndex() - 1;
        switch (format.ToUpperInvariant())
        {
            case "PNG":
                Conversion.SavePng(filename, pdf, index, page.Doc.Password, options);
                break;
            case "JPEG":
            case "JPG":
                Conversion.SaveJpeg(filename, pdf, index, page.Doc.Password, options);
                break;
            default:
                throw new ArgumentException($"Unsupported format: {format}", nameof(format));
        }
    }

    public void Dispose()
    {
    }
}
