/*
 * Hands out one cached TrackingLogger per category name, all sharing one tracking service; the
 * concurrent dictionary allows requests from several threads, and Dispose just empties the cache.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace ObvaBex.Desktop.Tracking;

public class TrackingLoggerProvider : ILoggerProvider
{
    private readonly ITrackingService _trackingService;
    private readonly ConcurrentDictionary<string, TrackingLogger> _loggers = new();

    public TrackingLoggerProvider(ITrackingService trackingService)
    {
        _trackingService = trackingService;
    }

    public ILogger CreateLogger(string categoryName)
    {
        return _loggers.GetOrAdd(categoryName, name => new TrackingLogger(_trackingService));
    }

    public void Dispose()
    {
        _loggers.Clear();
    }
}
