namespace ObvaBex.Desktop.Extensions;

public static class HttpClientExtensions {
    private const int BufferSize = 81920;

    /// <summary>
    /// Downloads requestUri into destination, reporting the share received in percent (0-100) when
    /// the server gives a length. A non-success status throws HttpRequestException.
    /// </summary>
    public static async Task DownloadAsync(this HttpClient client, string requestUri, Stream destination,
        IProgress<double> progress = null, CancellationToken cancellationToken = default) {
        using var response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var length = response.Content.Headers.ContentLength;
        using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        var relativeProgress = length > 0 && progress != null
            ? new Progress<long>(received => progress.Report(received * 100d / length.Value))
            : null;
        await source.CopyToAsync(destination, BufferSize, relativeProgress, cancellationToken).ConfigureAwait(false);
        progress?.Report(100);
    }
}
