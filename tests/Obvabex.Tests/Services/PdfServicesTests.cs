/*
 * Writes small PDFs with the PDFNet API, runs PdfConverter and PdfToImageConverter on them, and
 * checks the results. OpenXml is used for .xlsx and .pptx output, SkiaSharp for image formats and
 * sizes, and PDFNet again for page counts. Each test instance has its own temp folder, deleted in
 * Dispose, and MakePhoto and MakePdf write into it.
 */
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.Logging.Abstractions;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using pdftron.PDF;
using pdftron.SDF;
using SkiaSharp;
using Xunit;

namespace Obvabex.Tests.Services;

/// <summary>
/// PdfConverter and PdfToImageConverter on PDFs that each test writes into its own
/// temp folder (through the PDFNet stand-in): a page of text each, the first with a photo.
/// </summary>
public class PdfServicesTests : IDisposable {
    private readonly string _dir = Directory.CreateTempSubdirectory("pdfservices").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task CompressPdf_Overwrite_CompressesTheSourceInPlace() {
        var source = MakePdf("in.pdf", MakePhoto(), "Alpha page", "Beta page");

        // With OutputType.Overwrite the result replaces the source. The given save path is never
        // created, and the returned path is the source's.
        var result = await new PdfConverter(NullLogger<PdfConverter>.Instance).CompressPdf(source, Path.Combine(_dir, "out.pdf"), CompressionMode.Basic, OutputType.Overwrite);

        Assert.Equal(source, result);
        Assert.False(File.Exists(Path.Combine(_dir, "out.pdf")));
        using var doc = new PDFDoc(result);
        Assert.Equal(2, doc.GetPageCount());
    }

    [Theory]
    [InlineData(".xlsx")]
    [InlineData(".pptx")]
    public async Task ConvertToExcelOrPowerPoint_WritesAPartPerPage_WithItsText(string extension) {
        var source = MakePdf("in.pdf", null, "Alpha page", "Beta page");
        var converter = new PdfConverter(NullLogger<PdfConverter>.Instance);
        var savePath = Path.Combine(_dir, "in_converted" + extension);

        // Each method returns the save path it was given when the conversion succeeds.
        var result = extension == ".xlsx" ? await converter.ConvertToExcel(source, savePath) : await converter.ConvertToPpt(source, savePath);

        Assert.Equal(savePath, result);
        List<string> texts;
        if (extension == ".xlsx") {
            using var excel = SpreadsheetDocument.Open(result, false);
            // Each worksheet or slide stands for one page. Their texts are joined with "|" so both
            // page texts can be found in one string.
            texts = excel.WorkbookPart!.WorksheetParts.Select(p => p.Worksheet.InnerText).ToList();
        }
        else {
            using var powerPoint = PresentationDocument.Open(result, false);
            texts = powerPoint.PresentationPart!.SlideParts.Select(p => p.Slide.InnerText).ToList();
        }
        Assert.Equal(2, texts.Count);
        Assert.Contains("Alpha page", string.Join("|", texts));
        Assert.Contains("Beta page", string.Join("|", texts));
    }

    [Fact]
    public async Task ExtractPages_AsJpeg_WritesOneJpegPerPage() {
        var source = MakePdf("in.pdf", null, "Alpha page", "Beta page");
        var folder = Path.Combine(_dir, "in_images");

        // ExtractPages writes one file per page, 2 here. SKCodec reads each file's header to
        // confirm that it really is JPEG.
        var files = await new PdfToImageConverter().ExtractPages(source, folder, ImageFormat.Jpeg);

        Assert.Equal(2, files.Count);
        Assert.All(files, file => Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(file).EncodedFormat));
    }

    [Fact]
    public async Task ExtractImages_WritesThePicturesPlacedOnThePages() {
        var source = MakePdf("in.pdf", MakePhoto(), "Alpha page", "Beta page");
        var folder = Path.Combine(_dir, "in_images");

        // Both calls write into the same folder. Only page 1 has a picture, so each returns
        // exactly one file.
        var jpegs = await new PdfToImageConverter().ExtractImages(source, folder, ImageFormat.Jpeg);
        var pngs = await new PdfToImageConverter().ExtractImages(source, folder, ImageFormat.Png);

        var jpeg = Assert.Single(jpegs);
        Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(jpeg).EncodedFormat);
        using var png = SKBitmap.Decode(Assert.Single(pngs));
        // The picture is placed at 400×300 points but comes out 600 pixels wide, the photo's own
        // width. The image is extracted at its stored size, not at the size it is drawn.
        Assert.Equal(600, png.Width);
    }

    /// <summary>
    /// Letter pages with the given texts; a photo, when given, is placed on the first page.
    /// </summary>
    private string MakePdf(string name, string photo, params string[] pageTexts) {
        var path = Path.Combine(_dir, name);
        using var doc = new PDFDoc();
        foreach (var text in pageTexts) {
            // A page of 612×792 points is US Letter, 8.5 × 11 inches at 72 points per inch.
            doc.PagePushBack(doc.PageCreate(new Rect(0, 0, 612, 792)));
            // The text is sized relative to the page and aligned to the top left, 72 points (one
            // inch) in. PageSet of the current page count stamps only the page just added.
            var stamper = new Stamper(Stamper.SizeType.e_relative_scale, 0.025, 0.025);
            stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_top);
            stamper.SetPosition(72, 72);
            stamper.StampText(doc, text, new PageSet(doc.GetPageCount()));
        }
        if (photo != null) {
            using var builder = new ElementBuilder();
            using var writer = new ElementWriter();
            writer.Begin(doc.GetPage(1));
            // The photo is drawn 400×300 points at x 72, y 72, measured from the page's bottom
            // left. This keeps the 4:3 ratio of the 600×450 photo.
            writer.WritePlacedElement(builder.CreateImage(pdftron.PDF.Image.Create(doc, photo), 72, 72, 400, 300));
            writer.End();
        }
        doc.Save(path, SDFDoc.SaveOptions.e_compatibility);
        return path;
    }

    /// <summary>
    /// A 600×450 JPEG of noisy colour, stored at high quality.
    /// </summary>
    private string MakePhoto() {
        var path = Path.Combine(_dir, "photo.jpg");
        // A fixed seed makes every run produce the same pixels. The red channel runs from 0 up to
        // 599 / 3 + 39 = 238, so it stays within a byte.
        var random = new Random(1);
        using var bitmap = new SKBitmap(600, 450);
        for (var y = 0; y < bitmap.Height; y++)
            for (var x = 0; x < bitmap.Width; x++)
                bitmap.SetPixel(x, y, new SKColor((byte)(x / 3 + random.Next(40)), (byte)(y / 2 + random.Next(40)), (byte)random.Next(256)));
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }
}
