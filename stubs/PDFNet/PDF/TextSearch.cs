// Stands in for pdftron.PDF.TextSearch: finds a text in a document's pages, one hit per Run, with
// its place (Highlights) and the line around it. The text is read with PdfPig; case is ignored.
using UglyToad.PdfPig.Content;

namespace pdftron.PDF;

public class TextSearch
{
    [Flags]
    public enum SearchMode
    {
        e_page_stop = 0x0002,
        e_highlight = 0x0004,
        e_ambient_string = 0x0008
    }

    public enum ResultCode
    {
        e_done,
        e_page,
        e_found
    }

    private PDFDoc _doc;
    private string _pattern;
    private SearchMode _mode;
    private int _page;
    private int _endPage;
    private string _pageText;
    private List<Letter> _pageLetters;
    private int _position;

    public bool Begin(PDFDoc doc, string pattern, int mode, int startPage, int endPage)
    {
        if (string.IsNullOrEmpty(pattern))
            return false;
        _doc = doc;
        _pattern = pattern;
        _mode = (SearchMode)mode;
        _page = Math.Max(startPage, 1);
        _endPage = endPage < 1 ? doc.GetPageCount() : Math.Min(endPage, doc.GetPageCount());
        _pageText = null;
        return true;
    }

    /// <summary>
    /// e_found with the hit's page, text and line (and its quads in highlights); e_page when a
    /// page is done (with e_page_stop); e_done after the last page.
    /// </summary>
    public ResultCode Run(ref int page, ref string result_str, ref string ambient_str, Highlights hlts)
    {
        while (_doc != null && _page <= _endPage)
        {
            if (_pageText == null)
                ReadPage();

            var index = _pageText.IndexOf(_pattern, _position, StringComparison.CurrentCultureIgnoreCase);
            if (index >= 0)
            {
                _position = index + _pattern.Length;
                page = _page;
                result_str = _pageText.Substring(index, _pattern.Length);
                if ((_mode & SearchMode.e_ambient_string) != 0)
                    ambient_str = Ambient(index);
                if ((_mode & SearchMode.e_highlight) != 0)
                    hlts?.Add(_page, Quads(index, _pattern.Length));
                return ResultCode.e_found;
            }

            page = _page;
            _page++;
            _pageText = null;
            if ((_mode & SearchMode.e_page_stop) != 0)
                return ResultCode.e_page;
        }
        return ResultCode.e_done;
    }

    public int GetCurrentPage() => _page;

    /// <summary>
    /// The page's text, lines joined by new lines and words by spaces; each character keeps its
    /// letter (null for the added spaces and new lines).
    /// </summary>
    private void ReadPage()
    {
        var text = new System.Text.StringBuilder();
        _pageLetters = new List<Letter>();
        using (var reader = PdfText.Open(_doc))
        {
            foreach (var line in PdfText.Lines(reader.GetPage(_page)))
            {
                foreach (var word in line)
                {
                    foreach (var letter in word.Letters)
                    {
                        text.Append(letter.Value);
                        for (var i = 0; i < letter.Value.Length; i++)
                            _pageLetters.Add(letter);
                    }
                    text.Append(' ');
                    _pageLetters.Add(null);
                }
                text[^1] = '\n';
            }
        }
        _pageText = text.ToString();
        _position = 0;
    }

    private string Ambient(int index)
    {
        var start = _pageText.LastIndexOf('\n', Math.Max(index - 1, 0)) + 1;
        var end = _pageText.IndexOf('\n', index);
        return _pageText.Substring(start, (end < 0 ? _pageText.Length : end) - start);
    }

    /// <summary>
    /// One quad for each run of the hit's letters that share a baseline.
    /// </summary>
    private double[] Quads(int index, int length)
    {
        var quads = new List<double>();
        Letter first = null;
        double left = 0, right = 0, bottom = 0, top = 0;
        for (var i = index; i <= index + length; i++)
        {
            var letter = i < index + length ? _pageLetters[i] : null;
            if (letter != null && first != null && Math.Abs(letter.Location.Y - first.Location.Y) < 0.5)
            {
                right = Math.Max(right, letter.BoundingBox.Right);
                bottom = Math.Min(bottom, letter.BoundingBox.Bottom);
                top = Math.Max(top, letter.BoundingBox.Top);
                continue;
            }
            if (first != null)
                quads.AddRange(new[] { left, bottom, right, bottom, right, top, left, top });
            first = letter;
            if (letter != null)
            {
                left = letter.BoundingBox.Left;
                right = letter.BoundingBox.Right;
                bottom = letter.BoundingBox.Bottom;
                top = letter.BoundingBox.Top;
            }
        }
        return quads.ToArray();
    }
}
