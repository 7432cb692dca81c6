/*
 * Declares a source of a string token for tracking.
 */
namespace ObvaBex.Desktop.Tracking
{
  public interface ITokenManager
  {
    string GetToken();
  }
}
