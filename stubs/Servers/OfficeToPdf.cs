// Stands in for the conversion service's Office-to-PDF engine: the output PDF holds the text of the
// uploaded Word, Excel or PowerPoint file (read with DocumentFormat.OpenXml, written with PDFsharp),
// paragraph by paragraph, row by row, slide by slide.
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.WPFonts;
using Drawing = DocumentFormat.OpenXml.Drawing;
using Word = DocumentFormat.OpenXml.Wordprocessing;

namespace Obvabex.Servers;

internal static class OfficeToPdf
{
    private static readonly object FontLock = new();

    public static byte[] Convert(string type, byte[] input)
    {
        using var source = new MemoryStream(input);
        var lines = type switch
        {
            "word-to-pdf" => ReadWord(source),
            "excel-to-pdf" => ReadExcel(source),
            "ppt-to-pdf" => ReadPowerPoint(source),
            _ => throw new NotSupportedException(type)
        };
        return WritePdf(lines);
    }

    private static List<string> ReadWord(Stream source)
    {
        using var document = WordprocessingDocument.Open(source, false);
        // Only paragraphs of the main body are read: headers, footers, footnotes and comments
        // never reach the PDF, and all formatting and images are dropped.
        return document.MainDocumentPart.Document.Body.Descendants<Word.Paragraph>().Select(p => p.InnerText).ToList();
    }

    private static List<string> ReadExcel(Stream source)
    {
        using var document = SpreadsheetDocument.Open(source, false);
        var workbook = document.WorkbookPart;
        var shared = workbook.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(s => s.InnerText).ToList();
        var lines = new List<string>();
        foreach (var sheet in workbook.Workbook.Sheets.Elements<Sheet>())
        {
            var part = (WorksheetPart)workbook.GetPartById(sheet.Id);
            // Each cell prints its stored value without the cell's number format, so a date cell
            // shows its serial number. Cells that are absent from the sheet XML leave no gap, so
            // columns of different rows need not line up.
            foreach (var row in part.Worksheet.Descendants<Row>())
                lines.Add(string.Join("  ", row.Elements<Cell>().Select(cell =>
                    cell.DataType?.Value == CellValues.SharedString ? shared[int.Parse(cell.InnerText)]
                    : cell.DataType?.Value == CellValues.InlineString ? cell.InlineString.InnerText
                    : cell.CellValue?.Text ?? "")));
        }
        return lines;
    }

    private static List<string> ReadPowerPoint(Stream source)
    {
        using var document = PresentationDocument.Open(source, false);
        var presentation = document.PresentationPart;
        return presentation.Presentation.SlideIdList.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
            .Select(id => (SlidePart)presentation.GetPartById(id.RelationshipId))
            .SelectMany(slide => slide.Slide.Descendants<Drawing.Paragraph>().Select(p => p.InnerText))
            .ToList();
    }

    private static byte[] WritePdf(List<string> lines)
    {
        EnsureFonts();
        using var document = new PdfDocument();
        var font = new XFont("Segoe WP", 11);
        PdfPage page = null;
        XGraphics graphics = null;
        double y = 0;
        foreach (var line in lines.SelectMany(l => Wrap(l, font)))
        {
            if (graphics == null || y > page.Height.Point - 50)
            {
                graphics?.Dispose();
                page = document.AddPage();
                graphics = XGraphics.FromPdfPage(page);
                y = 50;
            }
            graphics.DrawString(line, font, XBrushes.Black, 50, y);
            y += 16;
        }
        if (graphics == null)
            document.AddPage();
        graphics?.Dispose();
        using var output = new MemoryStream();
        document.Save(output);
        return output.ToArray();
    }

    private static IEnumerable<string> Wrap(string text, XFont font)
    {
        using var measure = XGraphics.CreateMeasureContext(new XSize(600, 800), XGraphicsUnit.Point, XPageDirection.Downwards);
        var line = "";
        foreach (var word in text.Split(' '))
        {
            var next = line.Length == 0 ? word : line + " " + word;
            if (line.Length > 0 && measure.MeasureString(next, font).Width > 495)
            {
                yield return line;
                next = word;
            }
            line = next;
        }
        yield return line;
    }

    /// <summary>
    /// PDFsharp finds no fonts on Linux: unless a resolver is already set (the PDFNet stand-in sets
    /// one when it runs in the same process), Segoe WP, which the PDFsharp package ships, serves all.
    /// </summary>
    private static void EnsureFonts()
    {
        lock (FontLock)
        {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new PackageFontResolver();
        }
    }

    private sealed class PackageFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new(bold ? "SegoeWP-Bold" : "SegoeWP");

        public byte[] GetFont(string faceName) => faceName == "SegoeWP-Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
    }
}
