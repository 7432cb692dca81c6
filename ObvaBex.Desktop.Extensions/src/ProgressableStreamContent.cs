using System.Net;

namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// Sends a stream as the request body and reports how much of it was sent, in percent (0-100).
/// </summary>
public class ProgressableStreamContent : HttpContent {
    private const int BufferSize = 81920;

    private readonly Stream _content;
    private readonly IProgress<double> _progress;

    public ProgressableStreamContent(Stream content, IProgress<double> progress) {
        _content = content ?? throw new ArgumentNullException(nameof(content));
        _progress = progress;
    }

    protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) {
        var length = _content.Length;
        return _content.CopyToAsync(stream, BufferSize,
            new Progress<long>(sent => _progress?.Report(length == 0 ? 100 : sent * 100d / length)));
    }

    protected override bool TryComputeLength(out long length) {
        length = _content.Length;
        return true;
    }
}
