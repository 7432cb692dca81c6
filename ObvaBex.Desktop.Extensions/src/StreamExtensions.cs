namespace ObvaBex.Desktop.Extensions;

public static class StreamExtensions {
    /// <summary>
    /// Asynchronously reads the bytes from one stream and writes them to another stream,
    /// reporting the running total of bytes copied.
    /// </summary>
    /// <param name="source">The stream to copy from.</param>
    /// <param name="destination">The stream to copy to.</param>
    /// <param name="bufferSize">The size, in bytes, of the buffer.</param>
    /// <param name="progress">If set, an implementation of the progress reporter to monitor progress.</param>
    /// <param name="cancellationToken">A cancellation token to observe while performing the operation.</param>
    public static async Task CopyToAsync(
        this Stream source,
        Stream destination,
        int bufferSize,
        IProgress<long> progress = null,
        CancellationToken cancellationToken = default
    ) {
        // bufferSize 0 passes this check, but a zero-length read returns 0, so nothing is copied.
        if (source == null) throw new ArgumentNullException(nameof(source));

        if (!source.CanRead) throw new ArgumentException("Has to be readable", nameof(source));

        if (destination == null) throw new ArgumentNullException(nameof(destination));

        if (!destination.CanWrite) throw new ArgumentException("Has to be writable", nameof(destination));

        if (bufferSize < 0) throw new ArgumentOutOfRangeException(nameof(bufferSize));

        // Copying starts at the source's current position; neither stream is flushed, rewound or
        // disposed.
        var buffer = new byte[bufferSize];
        long totalBytesRead = 0;
        int bytesRead;
        while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)
                   .ConfigureAwait(false)) != 0) {
            await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
            totalBytesRead += bytesRead;

            // Reports the cumulative count after each write. Each step adds at most bufferSize,
            // e.g. 81920 then 163840.
            progress?.Report(totalBytesRead);
        }
    }
}
