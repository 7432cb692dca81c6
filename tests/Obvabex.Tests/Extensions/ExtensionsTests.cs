/*
 * Checks three extension helpers and one error formatter. Xor is its own inverse and keeps the
 * input's length. EndsWith accepts a set of extensions. CopyToAsync reports running byte totals
 * and rejects a cancelled token or a negative buffer size. OpenFailure.Describe reports the
 * innermost exception with file paths masked.
 */
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using Xunit;

namespace Obvabex.Tests.Extensions;

public class ExtensionsTests {
    [Fact]
    public void Xor_AppliedTwice_RestoresInput() {
        // The key "key" is shorter than the 14-character input, yet the result keeps all 14
        // characters, and the same key turns it back into the input.
        var hidden = "key".Xor("a longer input");

        Assert.Equal(14, hidden.Length);
        Assert.Equal("a longer input", "key".Xor(hidden));
        // The match ignores case: "File.PDF" counts as ending in ".pdf", while ".txt" matches
        // neither entry.
        Assert.True("C:\\a\\File.PDF".EndsWith(new[] { ".docx", ".pdf" }));
        Assert.False("C:\\a\\File.txt".EndsWith(new[] { ".docx", ".pdf" }));
    }

    [Fact]
    public async Task CopyToAsync_ReportsRunningTotal_AndStopsWhenCancelled() {
        var source = new MemoryStream(new byte[10]);
        var destination = new MemoryStream();
        var reports = new List<long>();

        // With a buffer of 4 over 10 bytes the copy reads 4, 4 and then 2 bytes. Each report
        // carries the total so far: 4, 8, 10.
        await source.CopyToAsync(destination, 4, new SynchronousProgress(reports.Add));

        Assert.Equal(10, destination.Length);
        Assert.Equal(new long[] { 4, 8, 10 }, reports);
        // A token that is already cancelled makes the copy fail with an OperationCanceledException
        // or a subtype, which ThrowsAnyAsync accepts.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new MemoryStream(new byte[10]).CopyToAsync(new MemoryStream(), 4, null, new CancellationToken(true)));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() =>
            source.CopyToAsync(destination, -1));
    }

    [Fact]
    public void OpenFailure_DescribesInnermostException_WithoutPaths() {
        // The path sits only in the inner IOException. Describe must reach that innermost
        // exception and replace the quoted path with "<path>".
        var exception = new Exception("outer", new IOException("Access to the path 'C:\\Users\\me\\a.pdf' is denied."));

        // The result has the form "state|Type: message". The state comes from FileState, here
        // "Unknown" for a path that does not exist.
        Assert.Equal("Unknown|IOException: Access to the path '<path>' is denied.",
            OpenFailure.Describe(OpenFailure.FileState("/no/such/file"), exception));
        // The test assembly's own file exists on local disk, so FileState reports "Local" for it.
        Assert.Equal("Local", OpenFailure.FileState(typeof(ExtensionsTests).Assembly.Location));
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts each report to a captured context, this calls the
    /// action at once on the reporting thread. The list is therefore complete when CopyToAsync
    /// returns.
    /// </summary>
    private class SynchronousProgress : IProgress<long> {
        private readonly Action<long> _report;

        public SynchronousProgress(Action<long> report) => _report = report;

        public void Report(long value) => _report(value);
    }
}
