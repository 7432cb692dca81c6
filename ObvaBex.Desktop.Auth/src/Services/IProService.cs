/*
 * Declares user lookup by token or through a refresh-controlled call, resending of the
 * verification email, and geo-IP lookup.
 */
using System.Threading.Tasks;
using ObvaBex.Desktop.Auth.Models;

namespace ObvaBex.Desktop.Auth.Services;

public interface IProService
{
    Task<LocalUser> GetApiUserAsync(LocalToken token);
    /// <summary>
    /// Callers that omit forceRefresh get true, the opposite default of
    /// ITokenService.GetTokenAsync.
    /// </summary>
    Task<AuthServiceResponse<LocalUser>> GetApiUserOrCachedAsync(bool forceRefresh = true);
    Task ResendVerificationEmailAsync();
    Task<GeoIp> GetApiGeoIpAsync();
}
