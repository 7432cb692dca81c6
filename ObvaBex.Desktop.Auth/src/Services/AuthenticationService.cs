/*
 * Signs a desktop user in against a token server and keeps the resulting session. Password,
 * two-factor, sign-up, external-provider and Apple logins all post form-encoded requests to
 * configured endpoints. Every successful token response goes through Authenticate, which loads the
 * API user and saves the token and user through the token service. Error responses go through
 * HandleErrorResponse, which always throws. The browser-based flows start a one-shot loopback
 * HttpListener, open the system browser and wait for the single redirect. The class also builds
 * website app links, which carry the current access token when a user is signed in.
 */
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using ObvaBex.Desktop.Auth.Models;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Extensions.Models;
using Obvabex.Desktop.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Obvabex.Translations;
using System.Text;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace ObvaBex.Desktop.Auth.Services
{
    /// <summary>
    /// Holds no mutable state of its own. Settings are captured at construction, and session state
    /// lives behind ITokenService.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly AppSettings _proSettings;
        /// <summary>
        /// Endpoint URLs, the client id and base URLs for every request come from this snapshot.
        /// </summary>
        private readonly AuthenticationV3 _settings;
        private readonly IUtilitiesService _utilitiesService;
        private readonly ITokenService _tokenService;
        private readonly IProService _proService;
        private readonly ILogger<AuthenticationService> _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public AuthenticationService(IOptionsMonitor<AppSettings> proOptions, IOptionsMonitor<AuthenticationV3> options,
            IUtilitiesService utilitiesService, ITokenService tokenService, IHttpClientFactory clientFactory,
            IProService proService,
            ILogger<AuthenticationService> logger)
        {
            _utilitiesService = utilitiesService;
            _tokenService = tokenService;
            _proService = proService;
            _logger = logger;
            // CurrentValue is read once here, so later configuration reloads are not reflected in
            // this instance.
            _proSettings = proOptions.CurrentValue;
            _settings = options.CurrentValue;
            _httpClientFactory = clientFactory;
        }

        /// <summary>
        /// On success the create-account endpoint is expected to answer with a token response, so
        /// the new user is signed in right away. A 409 Conflict with no recognised error body
        /// becomes AuthenticationFailed_AlreadyInUse.
        /// </summary>
        public async Task SignUpAsync(string username, string password)
        {
            var signUpRequest = new SignUpRequest
            {
                Username = username,
                Password = password,
                ClientId = _settings.ClientId,
            };

            // Round-tripping through JSON turns the request object into a string dictionary. The
            // form field names are therefore the request type's JSON property names, not its C#
            // property names.
            var json = JsonConvert.SerializeObject(signUpRequest);
            var loginParameters =
                JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            var content = new FormUrlEncodedContent(loginParameters);

            var response = await _httpClientFactory
                .CreateClient(Constants.KeycloakHttpClientName)
                .PostAsync(_settings.CreateAccountEndpoint!, content);

            var contentString = await response.Content.ReadAsStringAsync();

            // HandleErrorResponse always throws, so the code below runs only for a success status.
            if (!response.IsSuccessStatusCode)
            {
                HandleErrorResponse(contentString, response);
            }

            var cr = JsonConvert.DeserializeObject<TokenResponse>(contentString);
            await Authenticate(new LocalToken(cr));
        }

        /// <summary>
        /// Uses the password grant. This is the only caller that passes the username to
        /// HandleErrorResponse, so only this flow can raise TwoFactorRequiredException or the
        /// password-reset message.
        /// </summary>
        public async Task LoginWithPasswordAsync(string username, string password)
        {
            var directGrantRequest = new DirectGrantRequest
            {
                Password = password,
                ClientId = _settings.ClientId,
                GrantType = "password",
                Username = username
            };

            var json = JsonConvert.SerializeObject(directGrantRequest);
            var loginParameters =
                JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            var content = new FormUrlEncodedContent(loginParameters);

            var response = await _httpClientFactory
                .CreateClient(Constants.KeycloakHttpClientName)
                .PostAsync(_settings.TokenEndpoint!, content);

            var responseContent = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                HandleErrorResponse(responseContent, response, username);
            }

            var result = JsonConvert.DeserializeObject<TokenResponse>(responseContent);
            // ExpiresIn is in seconds and is only logged. For example, 300 prints as 00:05:00. The
            // hh format shows hours within a day, so 90000 seconds would print 01:00:00.
            var expiry = TimeSpan.FromSeconds(result.ExpiresIn);
            _logger.LogDebug($"============= Token retrieved, expires in {expiry:hh\\:mm\\:ss}");

            await Authenticate(new LocalToken(result));
        }

        /// <summary>
        /// Completes a login that HandleErrorResponse interrupted with TwoFactorRequiredException.
        /// The token carried by that exception is sent back together with the one-time code.
        /// </summary>
        public async Task LoginWithTwoFactorAsync(string email, string token, string verificationCode)
        {
            var twoFactorGrantRequest = new TwoFactorGrantRequest 
            {
                ClientId = _settings.ClientId,
                Token = token,
                Otp = verificationCode
            };

            var json = JsonConvert.SerializeObject(twoFactorGrantRequest);
            var loginParameters =
                JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            var content = new FormUrlEncodedContent(loginParameters);

            var response = await _httpClientFactory
                .CreateClient(Constants.KeycloakHttpClientName)
                .PostAsync(_settings.TokenEndpoint!, content);

            var contentString = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                HandleErrorResponse(contentString, response);
            }

            var cr = JsonConvert.DeserializeObject<TokenResponse>(contentString);

            var expiry = TimeSpan.FromSeconds(cr.ExpiresIn);
            _logger.LogDebug($"============= Token retrieved, expires in {expiry:hh\\:mm\\:ss}");

            await Authenticate(new LocalToken(cr));
        }

        /// <summary>
        /// Converts a failed token-server response into an exception and never returns normally.
        /// The user-facing text starts from the status code and is then refined from the JSON body.
        /// The technical message collects the status, error and description for the log.
        /// </summary>
        private void HandleErrorResponse(string responseContent, HttpResponseMessage httpResponseMessage, string? username = null)
        {
            var loginErrorMessage = $"Login failed: {httpResponseMessage.StatusCode} | ";
            // Default message before the body is inspected. 401 maps to invalid credentials, 409
            // to already in use, and any other status to the generic error.
            var error = GetErrorFromStatusCode(httpResponseMessage.StatusCode);
            
            // An empty or whitespace body skips JSON parsing. The log text then comes from the
            // HttpResponseMessage extension instead.
            if (!string.IsNullOrWhiteSpace(responseContent))
            {
                try
                {
                    var loginError = JsonConvert.DeserializeObject<ApiErrorResponse>(responseContent);
                    loginErrorMessage += loginError.Error + " | " + loginError.ErrorDescription;

                    // For example, {"error":"invalid_grant","error_description":"Code not valid"}
                    // gives DLV_WrongCode. Any other invalid_grant description keeps the
                    // status-based message.
                    switch (loginError.Error)
                    {
                        case "invalid_grant":
                            if (loginError.ErrorDescription == "Code not valid")
                            {
                                error = Resource.DLV_WrongCode;
                            }
                            break;

                        case "invalid_token":
                            _logger.LogError("Invalid token error: {ErrorDescription}", 
                                loginError.ErrorDescription);
                            error = Resource.AuthenticationFailed_GenericError;
                            break;
                        
                        // Without a username, this case just breaks. It is in the excluded list
                        // below, so the status-based message is kept and a UserMessageException is
                        // thrown.
                        case "second_factor_email":
                            // Only throw TwoFactorRequiredException if username is provided
                            // (i.e., this is during an actual login attempt)
                            if (username != null)
                            {
                                _logger.LogInformation("Two-factor authentication required for user: {Username}", username);
                                throw new TwoFactorRequiredException(
                                    "two-factor authentication required",
                                    username,
                                    loginError.Token
                                );
                            }
                            break;
                        
                        // Without a username, the status-based message is kept.
                        case "password_reset_required":
                            if (username != null)
                            {
                                error = string.Format(Resource.AuthenticationFailed_PasswordResetRequired, username);
                            }
                            break;
                    }
                    
                    // Codes handled by the switch are excluded so their choice is not overwritten.
                    // Any other non-empty code goes through MapErrorCode. For example,
                    // "already_exists" becomes AuthenticationFailed_AlreadyInUse, and an unknown
                    // code is shown as is.
                    if (loginError.Error is not ("invalid_grant" or "invalid_token" or "second_factor_email" or "password_reset_required") &&
                        !string.IsNullOrEmpty(loginError.Error))
                    {
                        error = MapErrorCode(loginError.Error);
                    }
                    else if (string.IsNullOrEmpty(loginError.Error))
                    {
                        // With no top-level error, the body is parsed again as an ApiResponse
                        // wrapper, and data.error is used. For example,
                        // {"data":{"error":"password_too_short"}} gives Password_TooWeak.
                        var standardErrorResponse = JsonConvert.DeserializeObject<ApiResponse<ApiErrorResponse>>(responseContent);
                        var errorCode = standardErrorResponse?.Data?.Error;
                        if (!string.IsNullOrEmpty(errorCode))
                        {
                            loginErrorMessage += $"data.error={errorCode}";
                            error = MapErrorCode(errorCode);
                        }
                    }
                }
                catch (TwoFactorRequiredException)
                {
                    // Re-throw TwoFactorRequiredException so it can be caught by the UI layer
                    throw;
                }
                catch (Exception e)
                {
                    // Any parse failure, including a body of "null" that leaves loginError null,
                    // lands here. The raw body is kept in the log text, and the message chosen so
                    // far stays.
                    loginErrorMessage += responseContent + " | Response parsing failed: " + e.Message + ")";
                }
            }
            else
            {
                loginErrorMessage += httpResponseMessage.HttpRequestExceptionErrorMessage();
            }

            _logger.LogError(loginErrorMessage);
            // The catch clause for TwoFactorRequiredException comes before the general catch.
            // Without that order, the general catch would swallow it and this UserMessageException
            // would be thrown instead.
            throw new UserMessageException(error, loginErrorMessage);
        }

        /// <summary>
        /// Gives the fallback user message when the body offers nothing more specific.
        /// </summary>
        private string GetErrorFromStatusCode(HttpStatusCode httpStatusCode)
        {
            return httpStatusCode switch
            {
                HttpStatusCode.Unauthorized => Resource.AuthenticationFailed_InvalidCredentials,
                HttpStatusCode.Conflict => Resource.AuthenticationFailed_AlreadyInUse,
                _ => Resource.AuthenticationFailed_GenericError
            };
        }

        /// <summary>
        /// The four password-policy codes collapse to one weak-password message. Unrecognised codes
        /// pass through unchanged as the displayed text.
        /// </summary>
        private static string MapErrorCode(string errorCode)
        {
            return errorCode switch
            {
                "password_too_short" or "password_too_long" or "password_policy_violation" or "password_identical" => Resource.Password_TooWeak,
                "already_exists" => Resource.AuthenticationFailed_AlreadyInUse,
                _ => errorCode
            };
        }

        /// <summary>
        /// Authorization-code flow with PKCE through the system browser. The provider name goes to
        /// the authorization endpoint as kc_idp_hint. Cancelling the token stops the listener and
        /// surfaces as OperationCanceledException.
        /// </summary>
        public async Task LoginWithExternalProviderAsync(string provider, CancellationToken token)
        {
            // Create server listening for redirection
            var verifier = GetRandomString(32);
            // Each random string comes from 32 random bytes, encoded as 43 base64url characters
            // without padding. The verifier stays local and is sent only in the token request. The
            // server sees only its SHA-256 challenge in the browser URL.
            var state = GetRandomString(32);
            // The redirect URI has to be identical in the authorization URL and in the later token
            // request.
            var redirectUri = $"http://{IPAddress.Loopback}:{GetRandomUnusedPort()}/";
            var authUri = GetExternalAuthorizationUri(redirectUri, verifier, state, provider);
            byte[] responseBytes = Encoding.UTF8.GetBytes(await GetRedirectionPageContent());

            // The listener is started before the browser opens, so the redirect cannot arrive
            // before anything is listening.
            using var httpListener = new HttpListener();
            httpListener.Prefixes.Add(redirectUri);
            httpListener.Start();
            httpListener.IgnoreWriteExceptions = true;
            // Stopping the listener makes the pending GetContextAsync throw. The catch below turns
            // that into a cancellation exception.
            using var registration = token.Register(() => httpListener.Stop());
            _logger.LogDebug("============= Listening on " + redirectUri + " for " + provider);

            _utilitiesService.OpenLink(authUri);

            try
            {
                // Only one request is accepted. Any later redirect to this port goes unanswered
                // once the method ends.
                var context = await httpListener.GetContextAsync();
                var localListenerResponse = context.Response;

                localListenerResponse.ContentLength64 = responseBytes.Length;
                localListenerResponse.ContentType = "text/html";
                localListenerResponse.StatusCode = (int)HttpStatusCode.OK;

                // The query is copied before the response is written and its stream disposed.
                var query = new NameValueCollection(context.Request.QueryString);

                // The browser gets the return-to-app page before the query is validated, so the
                // user sees it even when the login then fails.
                await localListenerResponse.OutputStream.WriteAsync(responseBytes, 0, responseBytes.Length);
                await localListenerResponse.OutputStream.FlushAsync();
                await localListenerResponse.OutputStream.DisposeAsync();

                // An error parameter from the authorization server is thrown with its value as the
                // message.
                if (query.Get("error") != null)
                {
                    throw new Exception(query.Get("error")!);
                }

                var code = query["code"];

                if (code == null)
                {
                    throw new Exception("Malformed authorization response");
                }

                // The state must match the value generated above. A redirect that was not produced
                // by this request is rejected before the code is exchanged.
                if (query["state"] != state)
                {
                    throw new Exception("Response validation failed");
                }

                // Runs only after the redirect passed validation, and before the token exchange.
                WindowManager.Focus(bringToFront: true);

                // The exchange sends the original verifier, which lets the server check it against
                // the S256 challenge it received earlier.
                var tokenRequest = new TokenRequest
                {
                    GrantType = "authorization_code",
                    ClientId = _settings.ClientId,
                    Code = code,
                    CodeVerifier = verifier,
                    RedirectUrl = redirectUri,
                    Scope = "openid"
                };

                var json = JsonConvert.SerializeObject(tokenRequest);
                var tokenParameters =
                    JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

                var content = new FormUrlEncodedContent(tokenParameters);

                var response = await _httpClientFactory
                    .CreateClient(Constants.KeycloakHttpClientName)
                    .PostAsync(_settings.TokenEndpoint!, content);

                var contentString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    HandleErrorResponse(contentString, response);
                }

                var cr = JsonConvert.DeserializeObject<TokenResponse>(contentString);

                var expiry = TimeSpan.FromSeconds(cr.ExpiresIn);
                _logger.LogDebug($"============= Token retrieved, expires in {expiry:hh\\:mm\\:ss}");

                await Authenticate(new LocalToken(cr));

                localListenerResponse.Close();
            }
            catch
            {
                // If cancellation was requested, ThrowIfCancellationRequested throws
                // OperationCanceledException in place of the listener error. Otherwise the
                // original exception is rethrown.
                httpListener.Stop();
                registration.Unregister();
                token.ThrowIfCancellationRequested();
                throw;
            }
        }

        /// <summary>
        /// Asks Apple's authorization endpoint for both a code and an id_token. The id_token read
        /// from the redirect is then exchanged at the token endpoint with the token-exchange grant.
        /// </summary>
        public async Task LoginWithAppleAsync()
        {
            // Create server listening for redirection
            var state = GetRandomString(32);
            var redirectUri = $"http://{IPAddress.Loopback}:{GetRandomUnusedPort()}/";

            var appleAuthUrl = new UriBuilder(_settings.AppleAuthBaseUrl ?? "")
            {
                Port = -1,
                Path = _settings.AppleAuthEndpoint
            };
            // ParseQueryString keeps any query already in the base URL. Its ToString URL-encodes
            // the added values, such as the space in "code id_token".
            var appleAuthQuery = HttpUtility.ParseQueryString(appleAuthUrl.Query);
            appleAuthQuery["client_id"] = "YOUR_APPLE_CLIENT_ID";
            appleAuthQuery["response_type"] = "code id_token";
            appleAuthQuery["response_mode"] = "fragment";
            appleAuthQuery["redirect_uri"] = redirectUri;
            appleAuthQuery["state"] = state;
            appleAuthUrl.Query = appleAuthQuery.ToString();
            var authUri = appleAuthUrl.Uri;

            // The listener is started before the browser opens, so the redirect cannot be missed.
            var httpListener = new HttpListener();
            httpListener.Prefixes.Add(redirectUri);
            httpListener.Start();
            _logger.LogDebug("============= Listening on " + redirectUri);
            _utilitiesService.OpenLink(authUri);

            var context = await httpListener.GetContextAsync();
            var localListenerResponse = context.Response;
            var responseString = await GetRedirectionPageContent();
            // Send a response (so the browser doesn't keep waiting)
            var responseBytes = Encoding.UTF8.GetBytes(responseString);

            localListenerResponse.ContentLength64 = responseBytes.Length;
            var responseOutput = localListenerResponse.OutputStream;
            // The write is not awaited. Its continuation closes the output and stops the listener,
            // while this method goes on to validate the query.
            responseOutput.WriteAsync(responseBytes, 0, responseBytes.Length).ContinueWith((task) =>
            {
                responseOutput.Close();
                httpListener.Stop();

                _logger.LogDebug("============= Stop listening on " + redirectUri);
            });

            // The exception message includes the whole received query string, to help diagnose
            // what the redirect carried.
            var idToken = context.Request.QueryString["id_token"];
            if (idToken == null)
            {
                throw new Exception($"Missing id token in the response: {context.Request.QueryString}");
            }

            if (context.Request.QueryString["state"] != state)
            {
                throw new Exception("Response validation failed");
            }

            // The Apple id_token is the subject token, with subject_issuer "apple". A refresh
            // token is requested in exchange.
            var tokenRequest = new AppleTokenRequest
            {
                GrantType = "urn:ietf:params:oauth:grant-type:token-exchange",
                ClientId = _settings.ClientId,
                SubjectIssuer = "apple",
                SubjectTokenType = "urn:ietf:params:oauth:token-type:id_token",
                SubjectToken = idToken,
                RequestedTokenType = "urn:ietf:params:oauth:token-type:refresh_token"
            };

            var json = JsonConvert.SerializeObject(tokenRequest);
            var tokenParameters =
                JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            var content = new FormUrlEncodedContent(tokenParameters);

            var response = await _httpClientFactory
                .CreateClient(Constants.KeycloakHttpClientName)
                .PostAsync(_settings.TokenEndpoint!, content);

            var contentString = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                HandleErrorResponse(contentString, response);
            }

            var cr = JsonConvert.DeserializeObject<TokenResponse>(contentString);

            var expiry = TimeSpan.FromSeconds(cr.ExpiresIn);
            _logger.LogDebug($"============= Token retrieved, expires in {expiry:hh\\:mm\\:ss}");

            await Authenticate(new LocalToken(cr));
        }

        /// <summary>
        /// Only a UserPrincipal session revokes the stored refresh token and logs out locally.
        /// Local files are deleted in every case.
        /// </summary>
        public async Task Logout()
        {
            // With no refresh token stored, nothing is posted, but LocalLogout still runs in the
            // finally block.
            if (Thread.CurrentPrincipal is UserPrincipal)
            {
                try
                {
                    var localToken = _tokenService.GetLocalToken();

                    if (localToken?.RefreshToken != null)
                    {
                        var revokeHttpContent = new RevokeTokenRequest
                        {
                            ClientId = _settings.ClientId,
                            Token = localToken.RefreshToken,
                            TokenTypeHint = "refresh_token"
                        };

                        var json = JsonConvert.SerializeObject(revokeHttpContent);
                        var revokeParameters =
                            JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                        var revokeRequestContent = new FormUrlEncodedContent(revokeParameters);

                        await _httpClientFactory
                            .CreateClient(Constants.KeycloakHttpClientName)
                            .PostAsync(
                                _settings.RevokeEndpoint, revokeRequestContent);
                    }
                }
                finally
                {
                    // Ensure the Identity and the local token are cleared even if revocation fails
                    _tokenService.LocalLogout();
                }
            }

            // Runs for signed-in and signed-out states alike, so calling Logout while signed out
            // still clears local files.
            _tokenService.DeleteLocalFiles();
        }

        /// <summary>
        /// Returns false without side effects when no old token can be updated. If Authenticate
        /// throws, the exception propagates.
        /// </summary>
        public async Task<bool> TryAuthenticateFromOldToken()
        {
            var localToken = await _tokenService.TryUpdateOldToken();
            if (localToken != null)
            {
                await Authenticate(localToken);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shared last step of every login. If fetching the API user throws, nothing is saved, so
        /// the token and the user are stored together or not at all.
        /// </summary>
        private async Task Authenticate(LocalToken localToken)
        {
            var user = await _proService.GetApiUserAsync(localToken);
            _tokenService.SaveTokenAndUser(localToken, user);
        }

        /// <summary>
        /// Setting Port to -1 drops any explicit port, so the scheme's default port is used. Path
        /// is replaced by the authorization endpoint.
        /// </summary>
        private Uri GetExternalAuthorizationUri(string redirectUri, string codeVerifier, string state, string provider)
        {
            var loginUrl = new UriBuilder(_settings.BaseUrl ?? "")
            {
                Port = -1,
                Path = _settings.AuthorizationEndpoint
            };
            var loginQuery = HttpUtility.ParseQueryString(loginUrl.Query);
            loginQuery["grant_type"] = "authorization_code";
            loginQuery["client_id"] = _settings.ClientId;
            loginQuery["scope"] = "openid";
            loginQuery["redirect_uri"] = redirectUri;
            loginQuery["response_type"] = "code";
            // S256 challenge: base64url, without padding, of the SHA-256 digest of the verifier's
            // UTF-8 bytes. A 32-byte digest becomes 43 characters.
            loginQuery["code_challenge"] = WebEncoders.Base64UrlEncode(GetSHA256Bytes(codeVerifier));
            loginQuery["code_challenge_method"] = "S256";
            loginQuery["kc_idp_hint"] = provider;
            loginQuery["prompt"] = "select_account";
            loginQuery["state"] = state;
            loginUrl.Query = loginQuery.ToString();

            return loginUrl.Uri;
        }

        /// <summary>
        /// Builds a plain code-flow authorization URL with only client_id, redirect_uri and
        /// response_type. It has no PKCE challenge and no state.
        /// </summary>
        private Uri GetKeycloakLoginUri(string redirectUri)
        {
            var loginUrl = new UriBuilder(_settings.BaseUrl ?? "")
            {
                Port = -1,
                Path = _settings.AuthorizationEndpoint
            };
            var loginQuery = HttpUtility.ParseQueryString(loginUrl.Query);
            loginQuery["client_id"] = _settings.ClientId;
            loginQuery["redirect_uri"] = redirectUri;
            loginQuery["response_type"] = "code";
            loginUrl.Query = loginQuery.ToString();

            return loginUrl.Uri;
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest of the string's UTF-8 encoding.
        /// </summary>
        public static byte[] GetSHA256Bytes(string value)
        {
            using var sha256 = SHA256.Create();
            var enc = Encoding.UTF8;
            return sha256.ComputeHash(enc.GetBytes(value));
        }

        /// <summary>
        /// The length counts random bytes, not output characters. 32 bytes give 43 base64url
        /// characters.
        /// </summary>
        private string GetRandomString(int length)
        {
            var bytes = RandomNumberGenerator.GetBytes(length);
            return WebEncoders.Base64UrlEncode(bytes);
        }

        /// <summary>
        /// Picks a random port from the fixed list that no active TCP or UDP listener is using.
        /// </summary>
        private int GetRandomUnusedPort()
        {
            int[] wellKnownPorts =
            [
                44350,26218,41153,12370,19086,48169,3090,34186,38926,12174
            ];
            var ipgp = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] activeTcpListeners = ipgp.GetActiveTcpListeners();
            IPEndPoint[] activeUdpListeners = ipgp.GetActiveUdpListeners();
            // The active ports are gathered once per call. A port can still be taken between this
            // check and HttpListener.Start.
            var activePorts = activeTcpListeners.Select(l => l.Port).Union(activeUdpListeners.Select(l => l.Port));
            // Ordering by a fresh random double per element shuffles the free ports. First throws
            // InvalidOperationException if every listed port is in use.
            var wellKnownPort = wellKnownPorts
                .Where(wp => activePorts.All(ap => ap != wp))
                .OrderBy(_ => new Random().NextDouble())
                .First();
            return wellKnownPort;
        }

        /// <summary>
        /// Produces the HTML shown in the browser after a redirect. It loads a template next to the
        /// entry assembly and fills in localized strings. Without the template it uses the inline
        /// fallback.
        /// </summary>
        private async Task<string> GetRedirectionPageContent()
        {
            // Fallback HTML content
            var result = "<html><head></head><body>Please return to the app.</body></html>";

            try
            {
                // If there is no entry assembly, Location is null and GetDirectoryName returns
                // null. The fallback page is then used without logging.
                var executableFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location);
                if (executableFolder != null)
                {
                    // A missing or unreadable file throws. The catch logs the error and keeps the
                    // fallback page.
                    var pageContent = await File.ReadAllTextAsync(Path.Combine(executableFolder, "Resources\\HTML\\redirectpage.html"));
                    pageContent = pageContent.Replace("%%welcome%%", Resource.RedirectHtml_Welcome);
                    pageContent = pageContent.Replace("%%pleasereturn%%", Resource.RedirectHtml_PleaseReturn);
                    pageContent = pageContent.Replace("%%trouble%%", Resource.RedirectHtml_Trouble);
                    pageContent = pageContent.Replace("%%contactlink%%", Resource.Link_ContactSupport);
                    pageContent = pageContent.Replace("%%contact%%", Resource.Text_ContactSupport);
                    result = pageContent;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Fetching redirection HTML failed");
            }

            return result;
        }

        /// <summary>
        /// Opens the payment page with a loopback return address and waits for the browser to come
        /// back to it. The result of the visit is not read.
        /// </summary>
        public async Task RedirectToPaymentAsync(CancellationToken token)
        {
            var redirectUri = $"http://{IPAddress.Loopback}:{GetRandomUnusedPort()}/";
            // forceRefresh is true, so the access token in the link is refreshed before it is
            // handed to the website.
            var authUri = await GetPaymentAppLink(redirectUri, true);
            byte[] responseBytes = Encoding.UTF8.GetBytes(await GetRedirectionPageContent());

            using var httpListener = new HttpListener();
            httpListener.Prefixes.Add(redirectUri);
            httpListener.Start();
            httpListener.IgnoreWriteExceptions = true;
            using var registration = token.Register(() => httpListener.Stop());
            _logger.LogDebug("============= Listening on " + redirectUri + " for handle-apps#payment");

            // string.Format puts redirectUri into any {0} placeholder in the link's absolute URI.
            _utilitiesService.OpenLink(new Uri(string.Format(authUri.AbsoluteUri, redirectUri)));

            try
            {
                var context = await httpListener.GetContextAsync();
                var localListenerResponse = context.Response;

                localListenerResponse.ContentLength64 = responseBytes.Length;
                localListenerResponse.ContentType = "text/html";
                localListenerResponse.StatusCode = (int)HttpStatusCode.OK;

                var query = new NameValueCollection(context.Request.QueryString);

                await localListenerResponse.OutputStream.WriteAsync(responseBytes, 0, responseBytes.Length);
                await localListenerResponse.OutputStream.FlushAsync();
                await localListenerResponse.OutputStream.DisposeAsync();

                // Brings the app back once the browser returns to the loopback address.
                WindowManager.Focus(bringToFront: true);

                localListenerResponse.Close();
            }
            catch
            {
                // Same cancellation handling as the external login: a stopped listener becomes
                // OperationCanceledException when the token was cancelled.
                httpListener.Stop();
                registration.Unregister();
                token.ThrowIfCancellationRequested();
                throw;
            }
        }

        /// <summary>
        /// Builds a website link whose fragment carries the action. For example, Support gives
        /// "&lt;Link_Website&gt;handle-apps#a=support". An unknown action leaves just
        /// "handle-apps#".
        /// </summary>
        public async Task<string> GetAppLink(AppLinkAction action, bool forceRefresh = false)
        {
            var baseUrl = Resource.Link_Website + "handle-apps#";
            baseUrl += action switch
            {
                AppLinkAction.ShowBillingSubscription => "a=show-billing-subscription",
                AppLinkAction.ShowProfile => "a=show-profile",
                AppLinkAction.Support => "a=support",
                AppLinkAction.About => "a=about",
                AppLinkAction.Legal => "a=legal",
                AppLinkAction.ResetPassword => "a=reset-password",
                AppLinkAction.Payment => "a=payment",
                _ => "",
            };

            // Only a signed-in UserPrincipal with an access token adds "&at=<token>" to the
            // fragment. Otherwise the link carries no token.
            if (Thread.CurrentPrincipal is UserPrincipal userPrincipal)
            {
                var token = await _tokenService.GetTokenAsync(forceRefresh);
                if (token?.AccessToken != null)
                {
                    baseUrl += $"&at={token.AccessToken}";
                }
            }

            return baseUrl;
        }

        /// <summary>
        /// Appends the section to the profile link. For example, Team gives
        /// "...#a=show-profile&amp;at=...&amp;s=team", and an unlisted section gives
        /// "&amp;s=profile".
        /// </summary>
        public async Task<Uri> GetProfileAppLink(ProfileAppLinkSection section, bool forceRefresh = false)
        {
            var appLink = await GetAppLink(AppLinkAction.ShowProfile, forceRefresh);
            var sectionParameter = section switch
            {
                ProfileAppLinkSection.Password => "&s=password",
                ProfileAppLinkSection.BillingSubscription => "&s=billing-subscription",
                ProfileAppLinkSection.CompanyInfo => "&s=company-info",
                ProfileAppLinkSection.Invoices => "&s=invoices",
                ProfileAppLinkSection.Team => "&s=team",
                ProfileAppLinkSection.EmailNotifications => "&s=email-notifications",
                ProfileAppLinkSection.ProOptions => "&s=pro-options",
                _ => "&s=profile",
            };
            return new Uri(appLink + sectionParameter);
        }

        /// <summary>
        /// Adds the payment link data: r=desktop, d with the base64 JSON of PaymentAppLinkData, and
        /// ru with the base64 redirect URL. The default redirect URL is 23 UTF-8 bytes, which
        /// encode to 32 characters ending in one "=".
        /// </summary>
        public async Task<Uri> GetPaymentAppLink(string redirectUrl = "http://127.0.0.1:44350/", bool forceRefresh = false)
        {
            var appLink = await GetAppLink(AppLinkAction.Payment, forceRefresh);
            var paymentAppLink = new PaymentAppLinkData();
            if (Thread.CurrentPrincipal is UserPrincipal userPrincipal)
            {
                var user = _tokenService.GetCachedUser(false);
                if (user != null)
                {
                    // Flow is set only when signed in with a cached user. A user whose status is
                    // None gets "b2c_checkout", and any other status gets "update_payment_method".
                    paymentAppLink.Flow = user.Status == SubscriptionStatus.None ? "b2c_checkout" : "update_payment_method";
                }
            }

            var jsonString = JsonConvert.SerializeObject(paymentAppLink);
            // This is standard Base64, not base64url, so the values can contain '+', '/' and '='.
            var encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
            var encodedRedirectUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(redirectUrl));
            appLink = appLink + $"&r=desktop&d={encodedData}&ru={encodedRedirectUrl}";
            return new Uri(appLink);
        }
    }
}
