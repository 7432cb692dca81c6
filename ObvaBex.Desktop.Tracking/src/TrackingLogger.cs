/*
 * Turns error-level log entries into crash analytics events sent through the tracking service,
 * skipping network failures and entries that are marked as not being crashes.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;

namespace ObvaBex.Desktop.Tracking;

public partial class TrackingLogger : ILogger
{
    private readonly ITrackingService _trackingService;
    public static readonly EventId NotACrash = new(20449, "NotACrash");

    public TrackingLogger(ITrackingService trackingService)
    {
        _trackingService = trackingService;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        if (!IsEnabled(logLevel)) return;
        // The tracking service logs its own failed posts with NotACrash, so skipping it stops a
        // failed post from becoming another crash event in a loop.
        if (eventId.Id == NotACrash.Id) return;
        if (exception != null)
        {
            // Exact types are compared, so subclasses of HttpRequestException or
            // AggregateException don't match and are still reported.
            if (exception.GetType() == typeof(HttpRequestException) ||
                exception.GetType() == typeof(AggregateException) && exception.InnerException?.GetType() == typeof(HttpRequestException))
            {
                return;
            }
        }

        var message = state.ToString();
        if (exception != null)
        {
            // The exception message replaces the formatted state, preferring the inner exception's
            // message when there is one.
            message = exception.InnerException != null ?
                exception.InnerException.Message :
                exception.Message;
        }
        
        _trackingService.TrackAsync(ObvaBex.Desktop.Tracking.Event.App.Crashed(message));
    }

    /// <summary>
    /// Every enabled entry becomes a crash event, so only errors and worse are enabled.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel)
    {
        return logLevel >= LogLevel.Error && logLevel != LogLevel.None;
    }

    /// <summary>
    /// Scopes aren't supported, and null is returned.
    /// </summary>
    public IDisposable BeginScope<TState>(TState state)
    {
        return null;
    }
}
