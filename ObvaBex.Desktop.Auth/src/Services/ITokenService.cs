/*
 * Declares how the token and user are obtained and kept locally. It covers token fetching with
 * optional refresh, saving the token and user separately or together, reading them back, upgrading
 * an old token, and local logout with deletion of local files.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ObvaBex.Desktop.Auth.Models;

namespace ObvaBex.Desktop.Auth.Services;

public interface ITokenService
{
    /// <summary>
    /// Callers that omit forceRefresh get false, so a refresh happens only when it is asked for.
    /// </summary>
    Task<LocalToken> GetTokenAsync(bool forceRefresh = false);
    LocalToken GetLocalToken();
    LocalUser GetCachedUser(bool validateCache);
    void SaveUser(LocalUser localUser);
    void SaveToken(LocalToken token);
    void SaveTokenAndUser(LocalToken token, LocalUser localUser);
    void DeleteLocalFiles();
    Task<LocalToken> TryUpdateOldToken();
    void LocalLogout();
}
