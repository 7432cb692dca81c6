// Stands in for pdftron.PDF.Page: one page of a PDFDoc, held as a PDFsharp PdfPage.
using PdfSharp.Pdf;

namespace pdftron.PDF;

public class Page
{
    public enum Rotate
    {
        e_0 = 0,
        e_90 = 1,
        e_180 = 2,
        e_270 = 3
    }

    internal Page(PDFDoc doc, PdfPage pdfPage)
    {
        Doc = doc;
        PdfPage = pdfPage;
    }

    internal PDFDoc Doc { get; }

    internal PdfPage PdfPage { get; set; }

    /// <summary>
    /// The page number, from 1; 0 for a page not in its document.
    /// </summary>
    public int GetIndex() => Doc.IndexOf(PdfPage) + 1;

    public Rotate GetRotation() => (Rotate)((PdfPage.Rotate % 360 + 360) % 360 / 90);

    public Rect GetMediaBox()
    {
        var box = PdfPage.MediaBoxReadOnly;
        return new Rect(box.X1, box.Y1, box.X2, box.Y2);
    }

    /// <summary>
    /// The width of the crop box as shown, that is with the page's rotation applied.
    /// </summary>
    public double GetPageWidth() => IsTurned() ? CropHeight() : CropWidth();

    public double GetPageHeight() => IsTurned() ? CropWidth() : CropHeight();

    private bool IsTurned() => GetRotation() is Rotate.e_90 or Rotate.e_270;

    private double CropWidth() => PdfPage.EffectiveCropBoxReadOnly.Width;

    private double CropHeight() => PdfPage.EffectiveCropBoxReadOnly.Height;
}
