// Stands in for pdftron.PDF.ElementWriter: draws elements onto a page with PDFsharp's XGraphics.
// PDF points count up from the bottom-left corner, XGraphics from the top-left.
using PdfSharp.Drawing;

namespace pdftron.PDF;

public class ElementWriter : IDisposable
{
    private Page _page;
    private XGraphics _graphics;

    public void Begin(Page page)
    {
        End();
        PDFNet.EnsureInitialized();
        _page = page;
        _graphics = XGraphics.FromPdfPage(page.PdfPage, XGraphicsPdfPageOptions.Append);
    }

    public void WritePlacedElement(Element element)
    {
        var top = _page.PdfPage.Height.Point - element.Y - element.Height;
        _graphics.DrawImage(element.Image.XImage, element.X, top, element.Width, element.Height);
    }

    public void End()
    {
        if (_graphics == null)
            return;
        _graphics.Dispose();
        _graphics = null;
        _page.Doc.Changed();
        _page = null;
    }

    public void Dispose() => End();
}
