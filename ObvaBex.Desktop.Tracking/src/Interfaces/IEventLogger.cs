/*
 * Declares recording an analytics event together with a base address.
 */
namespace ObvaBex.Desktop.Tracking.Interfaces
{
  public interface IEventLogger
  {
    void Log(AnalyticsEvent message, string baseAddress);
  }
}
