// Stands in for pdftron.PDF.PageSet: a list of page numbers (from 1).
namespace pdftron.PDF;

public class PageSet : IDisposable
{
    public enum Filter
    {
        e_all
    }

    internal List<int> Pages { get; } = new();

    public PageSet()
    {
    }

    public PageSet(int pageNumber)
    {
        AddPage(pageNumber);
    }

    public void AddPage(int pageNumber)
    {
        Pages.Add(pageNumber);
    }

    /// <summary>
    /// The filter is ignored here; pdftron's PageSet uses it to keep only odd or even pages.
    /// </summary>
    public void AddRange(int rangeStart, int rangeEnd, Filter filter)
    {
        for (var pageNumber = rangeStart; pageNumber <= rangeEnd; pageNumber++)
            Pages.Add(pageNumber);
    }

    public void Dispose()
    {
    }
}
