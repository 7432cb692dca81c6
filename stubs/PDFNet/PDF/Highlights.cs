// Stands in for pdftron.PDF.Highlights: where found text lies, as quads (8 numbers each: the four
// corners in PDF points, counter-clockwise from the lower left) on a page.
namespace pdftron.PDF;

public class Highlights
{
    private readonly List<(int Page, double[] Quads)> _items = new();
    private int _current;

    public Highlights()
    {
    }

    internal void Add(int pageNumber, double[] quads)
    {
        _items.Add((pageNumber, quads));
    }

    /// <summary>
    /// Goes back to the first highlight.
    /// </summary>
    public void Begin(PDFDoc doc)
    {
        _current = 0;
    }

    public bool HasNext() => _current < _items.Count;

    public void Next() => _current++;

    public int GetCurrentPageNumber() => HasNext() ? _items[_current].Page : -1;

    public double[] GetCurrentQuads() => HasNext() ? _items[_current].Quads : Array.Empty<double>();
}
