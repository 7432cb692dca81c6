using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Auth.Models;

namespace ObvaBex.Desktop.Auth.Services
{
    /// <summary>
    /// Holds the current token in memory and reads and writes the encrypted token and user files.
    /// </summary>
    public class TokenService : ITokenService
    {
        private LocalToken _localToken;
        private readonly AuthenticationV3 _settings;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<TokenService> _logger;
        private ICacheService _cacheService;
        /// <summary>
        /// The leading dot is part of the file name and is joined directly to the local folder
        /// path.
        /// </summary>
        private string AuthDataFilePath => Constants.PathToLocalFolder + ".kc_adc";
        private string UserDataFilePath => Constants.PathToLocalFolder + ".kc_udc";

        public TokenService(IOptionsMonitor<AuthenticationV3> options, IHttpClientFactory httpClientFactory, ILogger<TokenService> logger, ICacheService cacheService)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _cacheService = cacheService;
            _settings = options.CurrentValue;
        }

        /// <summary>
        /// Returns the valid token from memory if present or otherwise valid cached token
        /// <param name="forceRefresh">If true, the token will be refreshed using the refresh token even if its still valid</param>
        /// </summary>
        public async Task<LocalToken> GetTokenAsync(bool forceRefresh = false)
        {
            _logger.LogDebug($"============= Fetching token...");
            // We first retrieve user data from memory if present. Then from cache
            if (!forceRefresh && _localToken != null && _localToken.IsValid())
            {
                _logger.LogDebug($"============= Token in memory is still valid");
                return _localToken;
            }

            var activeToken = await ReadCachedLocalTokenAsync();
            // forceRefresh skips both the memory and file shortcuts and goes straight to a
            // refresh.
            if (activeToken != null && activeToken.IsValid() && !forceRefresh)
            {
                _logger.LogDebug($"============= Locally cached token is still valid");
                _localToken = activeToken;
                return _localToken;
            }

            // The TaskCompletionSource is needed because awaiting StartNew with an async lambda
            // returns at the lambda's first await, not when it finishes.
            var tsc = new TaskCompletionSource<bool>();
            await Task.Factory.StartNew(async () =>
            {
                // A named system mutex serialises refreshes across processes. It is taken once, by
                // WaitOne, and released once in finally.
                using var mutex = new Mutex(false, "Obvabex.GetTokenAsync");
                try
                {
                    mutex.WaitOne();
                    //Assert that the token is not null and is valid
                    if (activeToken != null && activeToken.RefreshIsValid())
                    {
                        // Access has expired but refresh token is still valid. Exchange refresh token for new access token
                        var newToken = await RefreshTokenAsync(activeToken.RefreshToken);
                        if (newToken != null)
                        {
                            _localToken = newToken;
                        }
                    }
                    // else do nothing. Refresh token has expired, too. Nothing more we can do here
                }
                catch (Exception ex)
                {
                    // After SetException the TrySetResult in finally does nothing, so the awaiting
                    // caller sees the exception.
                    tsc.SetException(ex);
                }
                finally
                {
                    mutex.ReleaseMutex();
                    tsc.TrySetResult(true);
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            await tsc.Task;

            //If local token empty, then the user must have logged in and the user token was saved by the authorize endpoint code
            return _localToken;
        }

        /// <summary>
        /// Returns the token from memory if present or from cached version. The token might not be valid anymore or at all...
        /// </summary>
        public LocalToken GetLocalToken()
        {
            _logger.LogDebug($"============= Fetching local token...");
            // We first retrieve user data from memory if present. Then from cache
            if (_localToken != null)
            {
                return _localToken;
            }

            return ReadCachedLocalToken();
        }

        /// <summary>
        /// Deletes cache files
        /// </summary>
        public void DeleteLocalFiles()
        {
            if (File.Exists(AuthDataFilePath))
            {
                File.Delete(AuthDataFilePath);
            }
            if (File.Exists(UserDataFilePath))
            {
                File.Delete(UserDataFilePath);
            }
        }

        private async Task<LocalToken> RefreshTokenAsync(string refreshToken)
        {
            //Retrieve
            _logger.LogDebug($"============= Refreshing the token...");
            var bodyContent = new RefreshTokenRequest { ClientId = _settings.ClientId, GrantType = "refresh_token", RefreshToken = refreshToken };
            var json = JsonConvert.SerializeObject(bodyContent);
            // Round-tripping through JSON turns the request into form fields named by its
            // JsonProperty attributes.
            var dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            var body = new FormUrlEncodedContent(dictionary);
            var httpClient = _httpClientFactory.CreateClient(Constants.KeycloakHttpClientName);
            var httpResponse = await httpClient.PostAsync(_settings.TokenEndpoint, body);
            var response = await httpResponse.Content.ReadAsStringAsync();

            if (!httpResponse.IsSuccessStatusCode)
            {
                // Same split as ProService: 5xx means NetworkErrorException, other failures mean
                // ApiException with the server's error description.
                if ((int)httpResponse.StatusCode >= 500)
                {
                    //Server error, maybe no internet connection
                    throw new NetworkErrorException(response);
                }
                if (String.IsNullOrWhiteSpace(response))
                {
                    throw new ApiException(httpResponse.StatusCode, httpResponse.HttpRequestExceptionErrorMessage());
                }
                var apiError = JsonConvert.DeserializeObject<ApiErrorResponse>(response);
                throw new ApiException(httpResponse.StatusCode, apiError.ErrorDescription);
            }

            var token = JsonConvert.DeserializeObject<TokenResponse>(response);

            if (token != null)
            {
                var expiresIn = TimeSpan.FromSeconds(token.ExpiresIn);
                _logger.LogDebug($"============= Token retrieved, expires in {expiresIn:hh\\:mm\\:ss}");
                var localToken = new LocalToken(token);
                // The new token is saved to memory and to disk before it is returned.
                SaveToken(localToken);

                return localToken;
            }
            return null;
        }

        /// <summary>
        /// Tries to read the cookies and (re-)store the local token if the cookie is still valid
        /// </summary>
        public async Task<LocalToken> TryUpdateOldToken()
        {
            // Load from cookies for backwards compatibility
            var cookieManager = new CookieManager();
            var oldUserToken = cookieManager.ReadCookie();
            var oldCookie = cookieManager.ReadRequestCookie();

            // Delete cookie files
            cookieManager.DeleteCookieFiles();

            // Exchange old cookie for new token stored in separate file
            if (oldUserToken == null || oldUserToken.CookieExpiryDate < DateTime.Now || oldCookie == null)
            {
                // Old cookie has expired. Needs a new login.
                return null;
            }

            return await ExchangeOldTokenAsync(oldCookie);
        }

        /// <summary>
        /// Logs out the user locally by deleting cached files and removing the token from memory
        /// </summary>
        public void LocalLogout()
        {
            if (Thread.CurrentPrincipal is UserPrincipal principal)
            {
                principal.Identity = new AnonymousIdentity();
            }

            DeleteLocalFiles();
            _localToken = null;
        }

        private async Task<LocalToken> ExchangeOldTokenAsync(string oldCookie)
        {
            _logger.LogDebug("============= Exchanging old cookie token...");
            try
            {
                // The password grant is sent with no credentials; the old session cookie in the
                // header authenticates it.
                var bodyContent = new ExchangeOldTokenRequest { ClientId = _settings.ClientId, GrantType = "password" };
                var json = JsonConvert.SerializeObject(bodyContent);
                var dictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                var body = new FormUrlEncodedContent(dictionary);
                var httpClient = _httpClientFactory.CreateClient(Constants.KeycloakHttpClientName);
                httpClient.DefaultRequestHeaders.Add("Cookie", oldCookie);
                var httpResponse = await httpClient.PostAsync(_settings.TokenEndpoint, body);
                var response = await httpResponse.Content.ReadAsStringAsync();

                if (!httpResponse.IsSuccessStatusCode)
                {
                    if (String.IsNullOrWhiteSpace(response))
                    {
                        throw new Exception(httpResponse.HttpRequestExceptionErrorMessage());
                    }
                    var error = JsonConvert.DeserializeObject<ApiErrorResponse>(response);
                    throw new Exception(error.ErrorDescription);
                }

                var token = JsonConvert.DeserializeObject<TokenResponse>(response);

                if (token != null)
                {
                    var expiresIn = TimeSpan.FromSeconds(token.ExpiresIn);
                    _logger.LogDebug($"============= Token retrieved, expires in {expiresIn:hh\\:mm\\:ss}");
                    // Unlike a refresh, the exchanged token is not saved here; the caller must
                    // persist it.
                    return new LocalToken(token);
                }
            }
            catch (HttpHandlerException)
            {
                // Timeout error
                throw new ExchangeOldTokenException();
            }
            catch (NetworkErrorException)
            {
                // Network error
                throw new ExchangeOldTokenException();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Unhandled exception in ExchangeOldTokenAsync");
                // Every failure, including timeouts and network errors, is reduced to
                // ExchangeOldTokenException, so the cause is not passed on.
                throw new ExchangeOldTokenException();
            }
            return null;
        }

        /// <summary>
        /// Gets last cached user, doesn't validate API communication.
        /// Does not refresh the access token, i.e. user is always offline after calling this method
        /// <returns>A user entity object. Null if the user has never been authenticated or if the cached tokens expired</returns>
        /// </summary>
        public LocalUser GetCachedUser(bool validateCache)
        {
            _logger.LogDebug($"============= Fetching cached user...");
            //First we need to read cached tokens
            var localToken = ReadCachedLocalToken();

            // A token counts as usable if either its access part or its refresh part is still
            // valid.
            if (localToken == null || (!localToken.IsValid() && !localToken.RefreshIsValid()))
            {
                //No cached tokens
                return null;
            }

            var localUser = ReadCachedLocalUser();
            if (validateCache)
            {
                if (localUser == null || !localUser.IsValid())
                {
                    throw new CachedUserExpiredException();
                }
            }

            if (localUser != null)
            {
                // The memory token is only set when a cached user exists, so a token without a
                // user stays out of memory.
                _localToken = localToken;
            }
            return localUser;
        }

        public void SaveUser(LocalUser localUser)
        {
            _logger.LogDebug($"============= Saving user to cache...");
            _cacheService.SaveFileContent(localUser, UserDataFilePath);
        }

        public void SaveToken(LocalToken token)
        {
            _logger.LogDebug($"============= Saving token to cache...");
            // Memory is updated even when encryption fails and the file is not written.
            _localToken = token;
            _cacheService.SaveFileContent(token, AuthDataFilePath);
        }

        public void SaveTokenAndUser(LocalToken token, LocalUser localUser)
        {
            SaveToken(token);
            SaveUser(localUser);
        }

        private LocalUser ReadCachedLocalUser()
        {
            return _cacheService.ReadFileContent<LocalUser>(UserDataFilePath);
        }

        private LocalToken ReadCachedLocalToken()
        {
            return _cacheService.ReadFileContent<LocalToken>(AuthDataFilePath);
        }

        private async Task<LocalToken> ReadCachedLocalTokenAsync()
        {
            var response = await _cacheService.ReadFileContentAsync<LocalToken>(AuthDataFilePath);
            _logger.LogDebug($"============= Cached token expires at {response?.ExpiresAtUTC.ToLocalTime()}, refresh token expires at {response?.RefreshExpiresAtUTC.ToLocalTime()}");
            return response;
        }
    }
}
