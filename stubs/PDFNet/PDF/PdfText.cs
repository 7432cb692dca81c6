// Part of the pdftron PDFNet stand-in: reads a document's text with PdfPig, for TextSearch and the
// Office export.
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace pdftron.PDF;

internal static class PdfText
{
    internal static PdfDocument Open(PDFDoc doc)
    {
        return PdfDocument.Open(doc.GetBytes(), new ParsingOptions { Password = doc.Password });
    }

    /// <summary>
    /// The page's words as lines of text, top to bottom: words whose baselines lie within half a
    /// letter height share a line, and are read left to right.
    /// </summary>
    internal static List<List<Word>> Lines(UglyToad.PdfPig.Content.Page page)
    {
        var lines = new List<List<Word>>();
        foreach (var word in page.GetWords().OrderByDescending(w => w.BoundingBox.Bottom).ThenBy(w => w.BoundingBox.Left))
        {
            var line = lines.LastOrDefault();
            if (line != null && Math.Abs(line[0].BoundingBox.Bottom - word.BoundingBox.Bottom) <= line[0].BoundingBox.Height / 2)
                line.Add(word);
            else
                lines.Add(new List<Word> { word });
        }
        foreach (var line in lines)
            line.Sort((a, b) => a.BoundingBox.Left.CompareTo(b.BoundingBox.Left));
        return lines;
    }

    internal static string LineText(List<Word> line) => string.Join(" ", line.Select(w => w.Text));
}
