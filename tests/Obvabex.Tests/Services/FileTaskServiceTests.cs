/*
 * Runs FileTaskService, built through dependency injection from the fixture's configuration, on
 * Word-to-PDF tasks against the local servers. A good document must come back as a PDF holding its
 * text, with every status reported. A broken input, a poll answer without a result, or a files API
 * nobody listens on must each make RunTaskAsync return false. Servers and their configured values
 * are shared by the collection, so each test sets gateway_timeouts itself.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ObvaBex.Desktop.Extensions;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Models;
using UglyToad.PdfPig;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Obvabex.Tests.Services;

[Collection("Servers")]
public class FileTaskServiceTests : IDisposable {
    private readonly ServerFixture _servers;
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own temp folder, and
    /// Dispose deletes it with all its contents.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("filetask").FullName;

    public FileTaskServiceTests(ServerFixture servers) {
        _servers = servers;
    }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// pollBody, if given, answers every task poll in place of the stand-in; filesApiBasePath, if
    /// given, replaces the configured files API.
    /// </summary>
    private IFileTaskService CreateService(string pollBody = null, string filesApiBasePath = null) {
        // The settings are read eagerly here only for ApiBasePath, the client's base address. The
        // service gets its own options from the Configure call below.
        var config = _servers.Configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<AppSettings>(_servers.Configuration.GetSection(nameof(AppSettings)));
        // PostConfigure runs after the Configure binding, so this value replaces the configured
        // FilesApiBasePath.
        if (filesApiBasePath != null)
            services.PostConfigure<AppSettings>(s => s.FilesApiBasePath = filesApiBasePath);
        // This registers the named client with base address ApiBasePath. When pollBody is given,
        // PollAnswer is added to that client's handler chain, ahead of the network.
        var client = services.AddHttpClient(Constants.ProServiceHttpClientName, c => c.BaseAddress = new Uri(config.ApiBasePath));
        if (pollBody != null)
            client.AddHttpMessageHandler(() => new PollAnswer(pollBody));
        services.AddSingleton<IFileTaskService, FileTaskService>();
        return services.BuildServiceProvider().GetRequiredService<IFileTaskService>();
    }

    /// <summary>
    /// Only GET requests to a path under /tasks/v1/tasks/ are answered, with 200 and the given
    /// body. Every other request, uploads included, goes on to the real server.
    /// </summary>
    private sealed class PollAnswer(string body) : DelegatingHandler {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            request.Method == HttpMethod.Get && request.RequestUri.AbsolutePath.StartsWith("/tasks/v1/tasks/")
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) })
                : base.SendAsync(request, cancellationToken);
    }

    [Fact]
    public async Task WordToPdf_UploadsPollsAndDownloads_ReportingProgress() {
        // This is reset to 0 at the end of the test. The configured value stays on the shared
        // server, and the other tests here set it themselves.
        await _servers.ConfigureAsync(new { gateway_timeouts = 1 });
        var input = Path.Combine(_folder, "letter.docx");
        // The document is disposed before the service reads it, so the package is fully written
        // and closed.
        using (var word = WordprocessingDocument.Create(input, DocumentFormat.OpenXml.WordprocessingDocumentType.Document)) {
            word.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("Hello cloud")))));
        }
        // A concurrent queue is used because statuses can be enqueued from thread-pool threads
        // while the test reads them.
        var statuses = new ConcurrentQueue<FileTaskStatus>();
        var task = new FileTask { Path = input, OutputPath = Path.Combine(_folder, "letter.pdf"), Tool = FileTaskTool.WordToPdf };

        // The callback's second argument is ignored; only the status is recorded.
        Assert.True(await CreateService().RunTaskAsync(task, (status, _) => statuses.Enqueue(status), CancellationToken.None));

        using (var pdf = PdfDocument.Open(task.OutputPath)) {
            Assert.Contains("Hello cloud", pdf.GetPage(1).Text);
        }
        // Upload and download progress is posted to the thread pool, so it may arrive late.
        for (var i = 0; i < 100 && !(statuses.Contains(FileTaskStatus.Uploading) && statuses.Contains(FileTaskStatus.Downloading)); i++)
            await Task.Delay(20);
        Assert.Contains(FileTaskStatus.Uploading, statuses);
        Assert.Contains(FileTaskStatus.Processing, statuses);
        Assert.Contains(FileTaskStatus.Downloading, statuses);
        Assert.Contains(FileTaskStatus.Done, statuses);
        await _servers.ConfigureAsync(new { gateway_timeouts = 0 });
    }

    [Fact]
    public async Task FailedTask_ReturnsFalse() {
        await _servers.ConfigureAsync(new { gateway_timeouts = 0 });
        var input = Path.Combine(_folder, "broken.docx");
        // Plain text under a .docx name cannot be converted. The run must return false and leave
        // no output file behind.
        File.WriteAllText(input, "not a document");
        var task = new FileTask { Path = input, OutputPath = Path.Combine(_folder, "broken.pdf"), Tool = FileTaskTool.WordToPdf };

        Assert.False(await CreateService().RunTaskAsync(task, (_, _) => { }, CancellationToken.None));
        Assert.False(File.Exists(task.OutputPath));
    }

    /// <summary>
    /// The cases are an empty body, a JSON null, a success flag with no data, and data with no
    /// contents. Each one must end the task with false rather than an exception.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("null")]
    [InlineData("{\"success\":true}")]
    [InlineData("{\"success\":true,\"data\":{}}")]
    public async Task PollAnswerWithoutResult_ReturnsFalse(string body) {
        await _servers.ConfigureAsync(new { gateway_timeouts = 0 });
        var input = Path.Combine(_folder, "letter.docx");
        // The content does not matter, because every poll is answered with the given body whatever
        // the upload holds.
        File.WriteAllText(input, "any");
        var task = new FileTask { Path = input, OutputPath = Path.Combine(_folder, "letter.pdf"), Tool = FileTaskTool.WordToPdf };

        Assert.False(await CreateService(pollBody: body).RunTaskAsync(task, (_, _) => { }, CancellationToken.None));
    }

    [Fact]
    public async Task UnreachableFilesApi_ReturnsFalse() {
        // Binding to port 0 gets a free port from the system. Stopping the listener right away
        // leaves nothing listening there when the service connects.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var input = Path.Combine(_folder, "letter.docx");
        File.WriteAllText(input, "any");
        var task = new FileTask { Path = input, OutputPath = Path.Combine(_folder, "letter.pdf"), Tool = FileTaskTool.WordToPdf };

        // Only the files API points at the closed port; ApiBasePath still points at the fixture's
        // server.
        var service = CreateService(filesApiBasePath: $"http://127.0.0.1:{closedPort}/files");

        Assert.False(await service.RunTaskAsync(task, (_, _) => { }, CancellationToken.None));
    }
}
