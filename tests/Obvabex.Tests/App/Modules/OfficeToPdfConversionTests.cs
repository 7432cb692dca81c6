/*
 * Converts a one-paragraph Word document to PDF through OfficeToPdfConversionService. The
 * service's IFileTaskService comes from a small service collection configured with the server's
 * AppSettings and the pro-service named HTTP client. The test writes the .docx with the Open XML
 * SDK and waits at most 60 seconds for the conversion. It then checks that the PDF exists and that
 * the service recorded its page count on the document.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion;
using Obvabex.Desktop.Services;
using ObvaBex.Desktop.Extensions;
using Xunit;

namespace Obvabex.Tests.App.Modules;

/// <summary>
/// Office to PDF as the batch panel calls it: OfficeToPdfConversionService through the cloud file
/// task service (the stand-in server), since no local Office is used.
/// </summary>
[Collection("Servers")]
public class OfficeToPdfConversionTests : IDisposable {
    private readonly ServerFixture _server;
    private readonly string _dir = Directory.CreateTempSubdirectory("officetopdf").FullName;

    public OfficeToPdfConversionTests(ServerFixture server) => _server = server;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task WordToPdf_ThroughTheCloud_WritesThePdf_AndCountsItsPages() {
        var source = Path.Combine(_dir, "letter.docx");
        // The using block closes the package, so the file is complete on disk before the
        // conversion reads it.
        using (var word = WordprocessingDocument.Create(source, WordprocessingDocumentType.Document)) {
            word.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Dear reader")))));
        }
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<AppSettings>(_server.Configuration.GetSection(nameof(AppSettings)));
        // The named client is registered without a base address or message handlers.
        services.AddHttpClient(Constants.ProServiceHttpClientName);
        services.AddSingleton<IFileTaskService, FileTaskService>();
        // Disposing the provider at the end of the test also disposes the FileTaskService
        // singleton and the client factory.
        using var provider = services.BuildServiceProvider();
        var service = new OfficeToPdfConversionService(new OfficeToPdfConverter(NullLogger<OfficeToPdfConverter>.Instance), provider.GetRequiredService<IFileTaskService>());
        var document = new ConvertedOffice { SourceFilePath = source, ConvertedFilePath = Path.Combine(_dir, "letter_converted.pdf") };

        // The 60-second cap turns a stuck cloud round trip into a timeout failure.
        var result = await service.ConvertOfficeToPdf(document, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(60));

        Assert.False(result.IsFailed, result.ExceptionMessage);
        Assert.True(File.Exists(document.ConvertedFilePath));
        // One short paragraph gives a one-page PDF, read from the count the service set on the
        // document.
        Assert.Equal(1, document.ConvertedPdfPageCount);
    }
}
