/*
 * Calls the PDF conversion services directly with ConvertedPdf documents like those the tool
 * panels build. Each test writes its inputs through ToolFiles into its own temporary folder, which
 * Dispose deletes. PdfConversionService wraps a PdfConverter with a null logger and serves the
 * compress and PDF-to-Word tests. PdfToImageService and ImageToPdfService are built inside their
 * tests. Outputs are reopened with PDFNet, the Open XML SDK or the file system rather than judged
 * by the returned result alone.
 */
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.Logging.Abstractions;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Services.Conversion;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using pdftron.PDF;
using Xunit;

namespace Obvabex.Tests.App.Modules;

/// <summary>
/// The conversion services wired as App.ConfigureServices wires them, called with the documents
/// the compress, PDF-to-Office, PDF-to-image and image-to-PDF panels build.
/// </summary>
public class ConversionServicesTests : IDisposable {
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets a separate folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("conversion").FullName;
    private readonly PdfConversionService _pdfConversionService = new(new PdfConverter(NullLogger<PdfConverter>.Instance));

    /// <summary>
    /// Recursive, so every input and output the test wrote goes with the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task Compress_AsCompressPanelCalls_WritesTheCopyAndItsSize() {
        var source = ToolFiles.MakePdf(_dir, "in.pdf", "One", "Two");
        // Duplicate with a separate out.pdf path leaves the source in place, so the copy's page
        // count can be compared with the two input pages.
        var document = new ConvertedPdf {
            SourceFilePath = source,
            ConvertedFilePath = Path.Combine(_dir, "out.pdf"),
            OutputType = OutputType.Duplicate,
            ConversionMode = PdfConversionToMode.Strong,
        };

        var result = await _pdfConversionService.ConvertPdf(document, CancellationToken.None);

        // The exception message is the failure text, so a failed conversion shows why.
        Assert.False(result.IsFailed, result.ExceptionMessage);
        // The service fills ConvertedFileName and ConvertedFileSize on the document it was given,
        // so they are read from document, not from result.
        Assert.Equal("out.pdf", document.ConvertedFileName);
        Assert.True(document.ConvertedFileSize > 0);
        using var doc = new PDFDoc(document.ConvertedFilePath);
        Assert.Equal(2, doc.GetPageCount());
    }

    [Fact]
    public async Task PdfToWord_AsPdfToOfficePanelCalls_WritesTheDocument() {
        var source = ToolFiles.MakePdf(_dir, "in.pdf", "Alpha page");
        // The mode is mapped by name: ConversionType.Docx.ToString() gives "Docx", and Enum.Parse
        // returns the PdfConversionToMode member with that name, throwing if there is none.
        var document = new ConvertedPdf {
            SourceFilePath = source,
            ConvertedFilePath = Path.Combine(_dir, "in_converted.docx"),
            ConversionMode = (PdfConversionToMode)Enum.Parse(typeof(PdfConversionToMode), ConversionType.Docx.ToString()),
        };

        var result = await _pdfConversionService.ConvertPdf(document, CancellationToken.None);

        Assert.False(result.IsFailed, result.ExceptionMessage);
        using var word = WordprocessingDocument.Open(document.ConvertedFilePath, false);
        // The stamped page text must survive into the Word body's text.
        Assert.Contains("Alpha page", word.MainDocumentPart!.Document.InnerText);
    }

    [Fact]
    public async Task Convert_WhenTheSourceIsMissing_EndsFailed_InsteadOfWaitingForEver() {
        var document = new ConvertedPdf {
            SourceFilePath = Path.Combine(_dir, "missing.pdf"),
            ConvertedFilePath = Path.Combine(_dir, "out.pdf"),
            OutputType = OutputType.Duplicate,
            ConversionMode = PdfConversionToMode.Basic,
        };

        // WaitAsync caps the wait at 30 seconds, so a conversion that never completes fails the
        // test with a timeout instead of hanging the run.
        var result = await _pdfConversionService.ConvertPdf(document, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(result.IsFailed);
    }

    [Fact]
    public async Task PdfToImage_Pages_WritesOneImagePerPage_IntoTheFolder() {
        var source = ToolFiles.MakePdf(_dir, "in.pdf", "One", "Two");
        var folder = Directory.CreateDirectory(Path.Combine(_dir, "in_images")).FullName;
        // For images, ConvertedFilePath is the existing output folder, not a file.
        var document = new ConvertedPdf { SourceFilePath = source, ConvertedFilePath = folder, ConversionMode = PdfConversionToMode.Png };
        var service = new PdfToImageService(new PdfToImageConverter());

        var result = await service.ConvertPdf(document, new PdfToImageOptions { Format = ImageFormat.Png }, CancellationToken.None);

        Assert.False(result.IsFailed, result.ExceptionMessage);
        // The path must come back unchanged, still pointing at the folder.
        Assert.Equal(folder, document.ConvertedFilePath);
        // Two source pages must give exactly two PNG files.
        Assert.Equal(2, Directory.GetFiles(folder, "*.png").Length);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ImagesToPdf_AsImageToPdfPanelCalls_OneFileOrOnePerImage(bool eachImageAsSeparatePdf) {
        var images = new List<string> { ToolFiles.MakePng(_dir, "a.png"), ToolFiles.MakePng(_dir, "b.png") };
        // Only ImageToPdfConverter is used below, so the other three constructor arguments are
        // null.
        var service = new ImageToPdfService(new ImageToPdfConverter(), null, null, null);
        var options = new ImageConvertOptions(PageSize.A4, PageOrientation.Portrait, eachImageAsSeparatePdf, MarginSize.SmallMargin);

        var saved = await service.ImageToPdfConverter.ConvertFromImage(images, Path.Combine(_dir, "a_converted.pdf"), options);

        // Distinct collapses repeated paths: one combined file when false, two files when true.
        Assert.Equal(eachImageAsSeparatePdf ? 2 : 1, saved.Distinct().Count());
        // Either way the pages add up to 2, one per image.
        var pages = saved.Sum(path => { using var doc = new PDFDoc(path); return doc.GetPageCount(); });
        Assert.Equal(2, pages);
    }
}
