/*
 * Declares tracking of an analytics event, both asynchronously and synchronously.
 */
using System.Threading.Tasks;

namespace ObvaBex.Desktop.Tracking
{
  public interface ITrackingService
  {
    Task TrackAsync(AnalyticsEvent analyticsEvent);
    void Track(AnalyticsEvent analyticsEvent);
  }
}
