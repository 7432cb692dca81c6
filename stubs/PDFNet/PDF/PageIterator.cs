// Stands in for pdftron.PDF.PageIterator: a position among a PDFDoc's pages, by page number.
namespace pdftron.PDF;

public class PageIterator : IDisposable
{
    private readonly PDFDoc _doc;
    private int _pageNumber;

    internal PageIterator(PDFDoc doc, int pageNumber)
    {
        _doc = doc;
        _pageNumber = pageNumber;
    }

    /// <summary>
    /// True while the iterator stands on a page, as pdftron's iterator does.
    /// </summary>
    public bool HasNext() => _pageNumber >= 1 && _pageNumber <= _doc.GetPageCount();

    public void Next() => _pageNumber++;

    public Page Current() => _doc.GetPage(_pageNumber);

    public int GetPageNumber() => _pageNumber;

    public void Dispose()
    {
    }
}
