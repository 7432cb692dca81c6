using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Obvabex.Translations;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Extensions.Models;
using ObvaBex.Desktop.Auth.Models;

namespace ObvaBex.Desktop.Auth.Services
{
    /// <summary>
    /// Calls the account, verification email and geo IP endpoints with the bearer token from
    /// ITokenService.
    /// </summary>
    public class ProService : IProService
    {
        private readonly AppSettings _settings;
        private readonly ITokenService _tokenService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<ProService> _logger;

        public ProService(IOptionsMonitor<AppSettings> options, ITokenService tokenService, IHttpClientFactory httpClientFactory, ILogger<ProService> logger)
        {
            _tokenService = tokenService;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            // CurrentValue is read once, so settings changed after construction are not picked up.
            _settings = options.CurrentValue;
        }

        /// <summary>
        /// Fetches user data from the API using a token
        /// </summary>
        public async Task<LocalUser> GetApiUserAsync(LocalToken token)
        {
            _logger.LogDebug("============= Fetching pro user...");
            var httpClient = _httpClientFactory.CreateClient(Constants.ProServiceHttpClientName);
            // Sets the header on the factory client's defaults; a new client is created for each
            // call.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var httpResponse = await httpClient.GetAsync(_settings.AccountUrl);
            var response = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                // 5xx responses are treated as a network problem so the caller falls back to the
                // cache instead of logging out.
                if ((int)httpResponse.StatusCode >= 500)
                {
                    //Server error, maybe no internet connection
                    throw new NetworkErrorException(response);
                }
                // Any 4xx response becomes ApiException, which GetApiUserOrCachedAsync handles by
                // logging the user out.
                throw new ApiException(httpResponse.StatusCode, httpResponse.ReasonPhrase);
            }

            var user = JsonConvert.DeserializeObject<ApiResponse<ApiUser>>(response)?.Data;

            if (user != null)
            {
                _logger.LogDebug($" ============= User data received: {user.UserMetadata?.FirstName} {user.UserMetadata?.LastName} {user.Email}");
                var localUser = new LocalUser(user.Id, user.Email, user.SubscriptionStatus, user.EmailVerified);
                // The user is cached before the principal is set, so a later offline start can
                // still find this account.
                _tokenService.SaveUser(localUser);
                Authenticate(localUser);
                return localUser;
            }

            return null;
        }

        private void Authenticate(LocalUser user)
        {
            if (user != null)
            {
                // Throws unless startup installed a UserPrincipal as the thread principal; a null
                // user skips the check.
                if (Thread.CurrentPrincipal is not UserPrincipal principal)
                {
                    throw new Exception("The application's default thread principal must be set to a CustomPrincipal object on startup");
                }
                principal.Identity = new UserIdentity(user);
            }
        }

        /// <summary>
        /// Gets the user object directly from the API if possible, otherwise returns the last known user from cache (must be a valid/non-expired one).
        /// If there is no user and the api authentication is also not valid, returns null.
        /// If the API is valid and cookies need to be renewed, will also renew the access token
        /// </summary>
        private async Task<LocalUser> GetApiUserAsync(bool forceRefresh = false)
        {
            var token = await _tokenService.GetTokenAsync(forceRefresh);
            if (token == null)
            {
                return null;
            }
            // Both exception types from the fetch pass through to the caller.
            return await GetApiUserAsync(token);
        }

        /// <summary>
        /// Returns the authenticated user or cached user if present and valid
        /// </summary>
        /// <returns>A user entity object or null if the user is not authenticated</returns>
        public async Task<AuthServiceResponse<LocalUser>> GetApiUserOrCachedAsync(bool forceRefresh = true)
        {
            //Get the user from the api
            try
            {
                var user = await GetApiUserAsync(forceRefresh);
                if (user != null)
                {
                    return new AuthServiceResponse<LocalUser>(user);
                }
            }
            catch (NetworkErrorException ex)
            {
                // One of the reasons this exception is thrown is that there is no internet connection
                // So we continue below with the cache data if available
                _logger.LogWarning(ex, "App seems to be offline...");
            }
            catch (ApiException ex)
            {
                // something went wrong during ApiSession, made request unauthorized
                _logger.LogError(ex, $"Couldn't update user due to unsuccessful response. API returned: {ex.ReasonPhrase} {ex.StatusCode}. Logging out.");
                _tokenService.LocalLogout();
                return new AuthServiceResponse<LocalUser>(null, true, Resource.Authentication_LoggedOut, ex);
            }
            catch (Exception ex)
            {
                // Unknown errors do not log out, because cached data may still be usable.
                _logger.LogError(ex, $"Unhandled exception happened in GetApiUserOrCachedAsync when trying to fetch user data from API");
                // continue as it can be that cached data still works
            }

            // They seem to be using the offline version, lets return the cached user data instead
            try
            {
                // Passing true makes an expired or missing cached user throw
                // CachedUserExpiredException instead of returning null.
                var user = _tokenService.GetCachedUser(true);
                if (user != null)
                {
                    return new AuthServiceResponse<LocalUser>(user);
                }
            }
            catch (CachedUserExpiredException ex)
            {
                // The cached user exists, but has expired
                _logger.LogError("Cached user has expired, logging out...");
                _tokenService.LocalLogout();
                return new AuthServiceResponse<LocalUser>(null, true, Resource.Authentication_OfflineTooLong, ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Unhandled exception happened in GetApiUserOrCachedAsync when trying to read cached user data");
            }

            // Reached when the API returned no user and the cache had none either; the local files
            // are cleared.
            _tokenService.LocalLogout();
            return new AuthServiceResponse<LocalUser>(null, true);
        }

        /// <summary>
        /// Resend the verification email
        /// </summary>
        public async Task ResendVerificationEmailAsync()
        {
            try
            {
                //Get the token
                var token = await _tokenService.GetTokenAsync();
                if (token == null)
                {
                    //Send back to login
                    _logger.LogError("Couldn't fetch token, logging out... ");
                    // SimpleLogout always throws, so the call below never runs with a null token.
                    SimpleLogout();
                }
                await ResendVerificationEmailAsync(token);
            }
            catch (NetworkErrorException ex)
            {
                _logger.LogWarning(ex, "App seems to be offline...");
                throw new UserMessageException(Resource.Exception_NetworkError, ex);
            }
            catch (UserMessageException)
            {
                // Rethrown as is so the catch-all below does not wrap the logout message.
                throw;
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Token has probably been invalidated
                _logger.LogError(ex, $"API call was unauthorized");
                // Also throws a UserMessageException after clearing local state.
                SimpleLogout(ex);
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.TooManyRequests)
            {
                // Too many requests
                _logger.LogError(ex, $"API returned 429 Too Many Requests");
                throw new UserMessageException(Resource.Exception_TooManyRequests, ex);
            }
            catch (ApiException ex)
            {
                // something went wrong during sending of the verification email
                _logger.LogError(ex, $"API exception happened while trying to send verification email: API returned: {ex.ReasonPhrase} {ex.StatusCode}");
                throw new UserMessageException(Resource.AuthenticationFailed_GenericError, ex);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Unhandled exception happened while trying to send verification email");
                throw new UserMessageException(Resource.AuthenticationFailed_GenericError, ex);
            }
        }

        /// <summary>
        /// Always throws; callers rely on this to stop their flow.
        /// </summary>
        private void SimpleLogout(Exception ex = null)
        {
            _tokenService.LocalLogout();
            if (ex != null)
            {
                throw new UserMessageException(Resource.Authentication_LoggedOut, ex);
            }
            else
            {
                throw new UserMessageException(Resource.Authentication_LoggedOut);
            }

        }

        private async Task ResendVerificationEmailAsync(LocalToken token)
        {
            _logger.LogDebug("============= Sending verification email...");
            var httpClient = _httpClientFactory.CreateClient(Constants.ProServiceHttpClientName);
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            // The POST has no body, and the response body is never read.
            var httpResponse = await httpClient.PostAsync(_settings.SendEmailUrl, null);

            //Validate response
            if (!httpResponse.IsSuccessStatusCode)
            {
                throw new ApiException(httpResponse.StatusCode, httpResponse.ReasonPhrase);
            }
        }

        /// <summary>
        /// Fetches the user's geo ip from the API
        /// </summary>
        public async Task<GeoIp> GetApiGeoIpAsync()
        {
            _logger.LogDebug("============= Fetching geo ip...");
            var httpClient = _httpClientFactory.CreateClient(Constants.ProServiceHttpClientName);
            // No Authorization header is set; this endpoint is called without a token.
            var httpResponse = await httpClient.GetAsync(_settings.GeoIpUrl);
            var response = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                if ((int)httpResponse.StatusCode >= 500)
                {
                    //Server error, maybe no internet connection
                    throw new NetworkErrorException(response);
                }
                throw new ApiException(httpResponse.StatusCode, httpResponse.ReasonPhrase);
            }

            var geoIp = JsonConvert.DeserializeObject<ApiResponse<GeoIp>>(response)?.Data;

            if (geoIp != null)
            {
                _logger.LogDebug($" ============= User data received: {geoIp.Country} {geoIp.City}");
                return geoIp;
            }

            return null;
        }
    }
}
