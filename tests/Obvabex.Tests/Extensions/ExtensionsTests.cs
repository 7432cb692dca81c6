using System.Net;
using Newtonsoft.Json;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Extensions.Models;
using Xunit;

namespace Obvabex.Tests.Extensions;

public class ExtensionsTests {
    [Fact]
    public void Xor_AppliedTwice_RestoresInput() {
        var hidden = "key".Xor("a longer input");

        Assert.Equal(14, hidden.Length);
        Assert.Equal("a longer input", "key".Xor(hidden));
        Assert.True("C:\\a\\File.PDF".EndsWith(new[] { ".docx", ".pdf" }));
        Assert.False("C:\\a\\File.txt".EndsWith(new[] { ".docx", ".pdf" }));
    }

    [Fact]
    public async Task CopyToAsync_ReportsRunningTotal_AndStopsWhenCancelled() {
        var source = new MemoryStream(new byte[10]);
        var destination = new MemoryStream();
        var reports = new List<long>();

        await source.CopyToAsync(destination, 4, new SynchronousProgress(reports.Add));

        Assert.Equal(10, destination.Length);
        Assert.Equal(new long[] { 4, 8, 10 }, reports);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new MemoryStream(new byte[10]).CopyToAsync(new MemoryStream(), 4, null, new CancellationToken(true)));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() =>
            source.CopyToAsync(destination, -1));
    }

    [Fact]
    public void OpenFailure_DescribesInnermostException_WithoutPaths() {
        var exception = new Exception("outer", new IOException("Access to the path 'C:\\Users\\me\\a.pdf' is denied."));

        Assert.Equal("Unknown|IOException: Access to the path '<path>' is denied.",
            OpenFailure.Describe(OpenFailure.FileState("/no/such/file"), exception));
        Assert.Equal("Local", OpenFailure.FileState(typeof(ExtensionsTests).Assembly.Location));
    }

    [Fact]
    public void Exceptions_CarryTheirMessages() {
        var response = new HttpResponseMessage(HttpStatusCode.BadGateway) { ReasonPhrase = "Bad Gateway" };
        var exception = new UserMessageException("Try again later", "token endpoint returned 500");

        Assert.Equal("Failed to post to Analytics httpResponseCode:BadGateway reason:Bad Gateway",
            response.HttpRequestExceptionErrorMessage());
        Assert.Equal("Try again later", exception.UserMessage);
        Assert.Equal("token endpoint returned 500", exception.Message);
    }

    [Fact]
    public void ApiResponse_ReadsSuccessAndData() {
        var response = JsonConvert.DeserializeObject<ApiResponse<Dictionary<string, string>>>(
            "{\"success\":true,\"data\":{\"country\":\"DE\"}}");

        Assert.True(response.Success);
        Assert.Equal("DE", response.Data["country"]);
        Assert.Null(JsonConvert.DeserializeObject<ApiResponse<string>>("{\"success\":false}").Data);
    }

    private class SynchronousProgress : IProgress<long> {
        private readonly Action<long> _report;

        public SynchronousProgress(Action<long> report) => _report = report;

        public void Report(long value) => _report(value);
    }
}
