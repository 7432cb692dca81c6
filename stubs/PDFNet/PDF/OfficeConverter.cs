// Stands in for the Office export of pdftron.PDF.Convert (ToWord, ToExcel, ToPowerPoint). No served
// package lays a PDF out as Office documents, so each export writes an Office file
// (DocumentFormat.OpenXml) that holds the PDF's text page by page: Word a paragraph per line and a
// page break per page, Excel a sheet per page with a row per line, PowerPoint a slide per page.
// Named OfficeConverter: a type named Convert in pdftron.PDF would clash with System.Convert in
// the files that import both namespaces.
using System.Security;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;
using UglyToad.PdfPig;

namespace pdftron.PDF;

/// <summary>
/// Each export reads the whole PDF's text through ReadPages before it creates the output package,
/// then writes only those text lines, with no images, fonts, positions or tables, unlike the PDFNet
/// Convert calls, which rebuild the page layout in the Office file. For PowerPoint the parts are
/// fed as fixed XML strings: master, layout and theme take the relationship IDs rId1 and rId2, so
/// the slides are numbered from rId3.
/// </summary>
public static class OfficeConverter
{
    public static void ToWord(string inputFilename, string outputFilename)
    {
        var pages = ReadPages(inputFilename);
        using var document = WordprocessingDocument.Create(outputFilename, WordprocessingDocumentType.Document);
        var body = new W.Body();
        for (var i = 0; i < pages.Count; i++)
        {
            if (i > 0)
                body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
            foreach (var line in pages[i])
                body.Append(new W.Paragraph(new W.Run(
                    new W.Text(line) { Space = SpaceProcessingModeValues.Preserve })));
        }
        document.AddMainDocumentPart().Document = new W.Document(body);
    }

    public static void ToExcel(string inputFilename, string outputFilename)
    {
        var pages = ReadPages(inputFilename);
        using var document = SpreadsheetDocument.Create(outputFilename, SpreadsheetDocumentType.Workbook);
        var workbookPart = document.AddWorkbookPart();
        workbookPart.Workbook = new S.Workbook();
        var sheets = workbookPart.Workbook.AppendChild(new S.Sheets());
        for (var i = 0; i < pages.Count; i++)
        {
            var sheetData = new S.SheetData();
            for (var row = 0; row < pages[i].Count; row++)
            {
                var reference = $"A{row + 1}";
                sheetData.Append(new S.Row(new S.Cell
                {
                    CellReference = reference,
                    DataType = S.CellValues.InlineString,
                    InlineString = new S.InlineString(new S.Text(pages[i][row]))
                }) { RowIndex = (uint)(row + 1) });
            }
            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new S.Worksheet(sheetData);
            sheets.Append(new S.Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = (uint)(i + 1), Name = $"Page {i + 1}" });
        }
    }

    public static void ToPowerPoint(string inputFilename, string outputFilename)
    {
        var pages = ReadPages(inputFilename);
        using var document = PresentationDocument.Create(outputFilename, PresentationDocumentType.Presentation);
        var presentationPart = document.AddPresentationPart();
        var masterPart = presentationPart.AddNewPart<SlideMasterPart>("rId1");
        var layoutPart = masterPart.AddNewPart<SlideLayoutPart>("rId1");
        layoutPart.AddPart(masterPart, "rId1");
        var themePart = masterPart.AddNewPart<ThemePart>("rId2");
        presentationPart.AddPart(themePart, "rId2");
        Feed(themePart, Theme);
        Feed(masterPart, Master);
        Feed(layoutPart, Layout);

        var slideIds = new StringBuilder();
        for (var i = 0; i < pages.Count; i++)
        {
            var slidePart = presentationPart.AddNewPart<SlidePart>($"rId{i + 3}");
            slidePart.AddPart(layoutPart, "rId1");
            var paragraphs = pages[i].Count == 0
                ? "<a:p/>"
                : string.Concat(pages[i].Select(line => $"<a:p><a:r><a:rPr lang=\"en-US\" sz=\"1200\"/><a:t>{SecurityElement.Escape(line)}</a:t></a:r></a:p>"));
            Feed(slidePart, string.Format(Slide, paragraphs));
            slideIds.Append($"<p:sldId id=\"{256 + i}\" r:id=\"rId{i + 3}\"/>");
        }
        Feed(presentationPart, string.Format(Presentation, slideIds));
    }

    /// <summary>
    /// The lines of each page, characters that XML cannot hold left out.
    /// </summary>
    private static List<List<string>> ReadPages(string inputFilename)
    {
        using var pdf = PdfDocument.Open(inputFilename);
        return pdf.GetPages()
            .Select(page => PdfText.Lines(page)
                .Select(line => new string(PdfText.LineText(line).Where(c => c == '\t' || c >= ' ' && !char.IsSurrogate(c) && c != '\uFFFE' && c != '\uFFFF').ToArray()))
                .ToList())
            .ToList();
    }

    private static void Feed(OpenXmlPart part, string xml)
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
        part.FeedData(stream);
    }

    private const string Namespaces =
        "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" " +
        "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" " +
        "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";

    private const string EmptyTree =
        "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";

    private const string Presentation =
        "<p:presentation " + Namespaces + "><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>" +
        "<p:sldIdLst>{0}</p:sldIdLst><p:sldSz cx=\"7772400\" cy=\"10058400\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>";

    private const string Master =
        "<p:sldMaster " + Namespaces + "><p:cSld><p:spTree>" + EmptyTree + "</p:spTree></p:cSld>" +
        "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" " +
        "accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
        "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>";

    private const string Layout =
        "<p:sldLayout " + Namespaces + "><p:cSld><p:spTree>" + EmptyTree + "</p:spTree></p:cSld>" +
        "<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>";

    // A page of text on a Letter-sized slide, with half-inch margins.
    private const string Slide =
        "<p:sld " + Namespaces + "><p:cSld><p:spTree>" + EmptyTree +
        "<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Text\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr>" +
        "<p:spPr><a:xfrm><a:off x=\"457200\" y=\"457200\"/><a:ext cx=\"6858000\" cy=\"9144000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>" +
        "<p:txBody><a:bodyPr wrap=\"square\"><a:normAutofit/></a:bodyPr><a:lstStyle/>{0}</p:txBody></p:sp>" +
        "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";

    private const string SolidFill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
    private const string Line = "<a:ln w=\"9525\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>";
    private const string Effect = "<a:effectStyle><a:effectLst/></a:effectStyle>";

    private const string Theme =
        "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office\"><a:themeElements>" +
        "<a:clrScheme name=\"Office\"><a:dk1><a:srgbClr val=\"000000\"/></a:dk1><a:lt1><a:srgbClr val=\"FFFFFF\"/></a:lt1>" +
        "<a:dk2><a:srgbClr val=\"44546A\"/></a:dk2><a:lt2><a:srgbClr val=\"E7E6E6\"/></a:lt2>" +
        "<a:accent1><a:srgbClr val=\"4472C4\"/></a:accent1><a:accent2><a:srgbClr val=\"ED7D31\"/></a:accent2>" +
        "<a:accent3><a:srgbClr val=\"A5A5A5\"/></a:accent3><a:accent4><a:srgbClr val=\"FFC000\"/></a:accent4>" +
        "<a:accent5><a:srgbClr val=\"5B9BD5\"/></a:accent5><a:accent6><a:srgbClr val=\"70AD47\"/></a:accent6>" +
        "<a:hlink><a:srgbClr val=\"0563C1\"/></a:hlink><a:folHlink><a:srgbClr val=\"954F72\"/></a:folHlink></a:clrScheme>" +
        "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>" +
        "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>" +
        "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + SolidFill + SolidFill + SolidFill + "</a:fillStyleLst>" +
        "<a:lnStyleLst>" + Line + Line + Line + "</a:lnStyleLst>" +
        "<a:effectStyleLst>" + Effect + Effect + Effect + "</a:effectStyleLst>" +
        "<a:bgFillStyleLst>" + SolidFill + SolidFill + SolidFill + "</a:bgFillStyleLst></a:fmtScheme>" +
        "</a:themeElements></a:theme>";
}
