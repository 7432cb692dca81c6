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

    [Theory]
    [InlineData(CompressionMode.Basic, OutputType.Overwrite)]
    [InlineData(CompressionMode.Strong, OutputType.Duplicate)]
    public async Task CompressPdf_WritesValidPdf_WithSamePages(CompressionMode mode, OutputType outputType) {
        var source = MakePdf("in.pdf", MakePhoto(), "Alpha page", "Beta page");
        var sourceBytes = File.ReadAllBytes(source);
        var copy = Path.Combine(_dir, "out.pdf");
        var converter = new PdfConverter(NullLogger<PdfConverter>.Instance);

        var result = await converter.CompressPdf(source, copy, mode, outputType);

        Assert.Equal(outputType == OutputType.Overwrite ? source : copy, result);
        using (var doc = new PDFDoc(result)) {
            Assert.Equal(2, doc.GetPageCount());
        }
        if (outputType == OutputType.Duplicate) {
            Assert.Equal(sourceBytes, File.ReadAllBytes(source));
        }
        if (mode == CompressionMode.Strong) {
            Assert.True(new FileInfo(result).Length < sourceBytes.Length);
        }
        Assert.Null(await converter.CompressPdf(Path.Combine(_dir, "missing.pdf"), copy, mode, outputType));
    }

    [Theory]
    [InlineData(".docx")]
    [InlineData(".xlsx")]
    [InlineData(".pptx")]
    public async Task ConvertToOffice_WritesThatFormat_WithEachPagesText(string extension) {
        var source = MakePdf("in.pdf", null, "Alpha page", "Beta page");
        var converter = new PdfConverter(NullLogger<PdfConverter>.Instance);
        var savePath = Path.Combine(_dir, "in_converted" + extension);

        var result = extension switch {
            ".docx" => await converter.ConvertToDoc(source, savePath),
            ".xlsx" => await converter.ConvertToExcel(source, savePath),
            _ => await converter.ConvertToPpt(source, savePath)
        };

        Assert.Equal(savePath, result);
        var texts = new List<string>();
        switch (extension) {
            case ".docx":
                using (var word = WordprocessingDocument.Open(result, false))
                    texts.Add(word.MainDocumentPart!.Document.InnerText);
                break;
            case ".xlsx":
                using (var excel = SpreadsheetDocument.Open(result, false))
                    texts.AddRange(excel.WorkbookPart!.WorksheetParts.Select(p => p.Worksheet.InnerText));
                break;
            default:
                using (var powerPoint = PresentationDocument.Open(result, false))
                    texts.AddRange(powerPoint.PresentationPart!.SlideParts.Select(p => p.Slide.InnerText));
                break;
        }
        var all = string.Join("|", texts);
        Assert.Contains("Alpha page", all);
        Assert.Contains("Beta page", all);
        if (extension != ".docx") {
            Assert.Equal(2, texts.Count);
        }
    }

    [Theory]
    [InlineData(ImageFormat.Png)]
    [InlineData(ImageFormat.Jpeg)]
    public async Task ExtractPages_WritesOneImagePerPage_InTheChosenFormat(ImageFormat format) {
        var source = MakePdf("in.pdf", null, "Alpha page", "Beta page");
        var folder = Path.Combine(_dir, "in_images");

        var files = await new PdfToImageConverter().ExtractPages(source, folder, format);

        Assert.Equal(2, files.Count);
        foreach (var file in files) {
            Assert.Equal(folder, Path.GetDirectoryName(file));
            Assert.Equal(format == ImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, SKCodec.Create(file).EncodedFormat);
        }
    }

    [Fact]
    public async Task ExtractImages_WritesThePicturesPlacedOnThePages() {
        var source = MakePdf("in.pdf", MakePhoto(), "Alpha page", "Beta page");
        var folder = Path.Combine(_dir, "in_images");

        var jpegs = await new PdfToImageConverter().ExtractImages(source, folder, ImageFormat.Jpeg);
        var pngs = await new PdfToImageConverter().ExtractImages(source, folder, ImageFormat.Png);

        var jpeg = Assert.Single(jpegs);
        Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(jpeg).EncodedFormat);
        using var png = SKBitmap.Decode(Assert.Single(pngs));
        Assert.Equal(600, png.Width);
    }

    /// <summary>
    /// Letter pages with the given texts; a photo, when given, is placed on the first page.
    /// </summary>
    private string MakePdf(string name, string photo, params string[] pageTexts) {
        var path = Path.Combine(_dir, name);
        using var doc = new PDFDoc();
        foreach (var text in pageTexts) {
            doc.PagePushBack(doc.PageCreate(new Rect(0, 0, 612, 792)));
            var stamper = new Stamper(Stamper.SizeType.e_absolute_size, 0.025, 0.025);
            stamper.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_left, Stamper.VerticalAlignment.e_vertical_top);
            stamper.SetPosition(72, 72);
            stamper.StampText(doc, text, new PageSet(doc.GetPageCount()));
        }
        if (photo != null) {
            using var builder = new ElementBuilder();
            using var writer = new ElementWriter();
            writer.Begin(doc.GetPage(1));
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
