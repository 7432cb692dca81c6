/*
 * Logout causes: Manually (0, the default), SessionExpired, Unauthorised.
 */
namespace Obvabex.Application.Models
{
    public enum LogoutReason
    {
        Manually, SessionExpired, Unauthorised
    }
}
