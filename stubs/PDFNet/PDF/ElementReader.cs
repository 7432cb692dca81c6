// Stands in for pdftron.PDF.ElementReader: walks the elements of a page. Only the images are
// read (PdfPig), which is all its callers look for.
using pdftron.SDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace pdftron.PDF;

public class ElementReader : IDisposable
{
    private PdfDocument _reader;
    private IEnumerator<IPdfImage> _images;

    public void Begin(Page page)
    {
        End();
        _reader = PdfText.Open(page.Doc);
        _images = _reader.GetPage(page.GetIndex()).GetImages().ToList().GetEnumerator();
    }

    /// <summary>
    /// The next element, or null at the end of the page.
    /// </summary>
    public Element Next()
    {
        return _images != null && _images.MoveNext() ? new Element(new Obj(_images.Current)) : null;
    }

    public void End()
    {
        _images = null;
        _reader?.Dispose();
        _reader = null;
    }

    public void Dispose() => End();
}
