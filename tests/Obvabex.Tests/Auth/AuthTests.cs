/*
 * Runs the authentication and account flows against the shared server through an AuthApp built per
 * test instance. Every user gets a fresh random address, so accounts from different tests do not
 * clash. Server-side setup goes through SetUserAsync, and mailed one-time codes come from
 * GetOtpAsync. Results are read from three places: the thread principal, the token service and the
 * UserMessage texts of exceptions. Dispose logs out locally and disposes the provider, so no token
 * or principal carries over to the next test.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using ObvaBex.Desktop.Auth.Models;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using Obvabex.Translations;
using Xunit;

namespace Obvabex.Tests.Auth;

[Collection("Servers")]
public class AuthTests : IDisposable {
    /// <summary>
    /// Long enough to be accepted, unlike "short" in the sign-up test.
    /// </summary>
    private const string Password = "secret123";
    private readonly AuthApp _app;

    public AuthTests(ServerFixture server) {
        _app = new AuthApp(server);
    }

    public void Dispose() {
        // Leave the process signed out for the tests that follow.
        _app.Tokens.LocalLogout();
        _app.Services.Dispose();
    }

    [Fact]
    public async Task SignUp_SignsInNewUser_AndMapsTakenNameAndShortPassword() {
        var name = AuthApp.NewUsername();

        // A successful sign-up also signs in: the principal becomes the new user and a refresh
        // token is stored.
        await _app.Authentication.SignUpAsync(name, Password);

        Assert.Equal(name, AuthApp.User.Email);
        Assert.True(AuthApp.User.IsAuthenticated);
        Assert.NotNull(_app.Tokens.GetLocalToken().RefreshToken);
        // Signing up the same address again surfaces as the AlreadyInUse message.
        var taken = await Assert.ThrowsAsync<UserMessageException>(() => _app.Authentication.SignUpAsync(name, Password));
        Assert.Equal(Resource.AuthenticationFailed_AlreadyInUse, taken.UserMessage);
        var weak = await Assert.ThrowsAsync<UserMessageException>(() => _app.Authentication.SignUpAsync(AuthApp.NewUsername(), "short"));
        Assert.Equal(Resource.Password_TooWeak, weak.UserMessage);
    }

    [Fact]
    public async Task LoginWithPassword_SignsIn_AndWrongPasswordGivesInvalidCredentials() {
        var name = AuthApp.NewUsername();
        await _app.Server.SetUserAsync(name, new { password = Password });

        // A wrong password leaves the principal anonymous.
        var wrong = await Assert.ThrowsAsync<UserMessageException>(() => _app.Authentication.LoginWithPasswordAsync(name, "wrong-password"));
        Assert.Equal(Resource.AuthenticationFailed_InvalidCredentials, wrong.UserMessage);
        Assert.IsType<AnonymousIdentity>(AuthApp.Principal.Identity);

        await _app.Authentication.LoginWithPasswordAsync(name, Password);

        Assert.Equal(name, AuthApp.User.Email);
        Assert.True(_app.Tokens.GetLocalToken().IsValid());
    }

    [Fact]
    public async Task LoginWithTwoFactor_AsksForTheCode_ThenTheMailedCodeSignsIn() {
        var name = AuthApp.NewUsername();
        await _app.Server.SetUserAsync(name, new { password = Password, two_factor = true });

        // With two_factor set, a correct password throws TwoFactorRequiredException, which carries
        // the address and a token that the second step sends back.
        var required = await Assert.ThrowsAsync<TwoFactorRequiredException>(() => _app.Authentication.LoginWithPasswordAsync(name, Password));
        Assert.Equal(name, required.Email);
        var wrongCode = await Assert.ThrowsAsync<UserMessageException>(() => _app.Authentication.LoginWithTwoFactorAsync(name, required.Token, "x"));
        Assert.Equal(Resource.DLV_WrongCode, wrongCode.UserMessage);

        // The code the server mailed completes the sign-in.
        await _app.Authentication.LoginWithTwoFactorAsync(name, required.Token, await _app.Server.GetOtpAsync(name));

        Assert.Equal(name, AuthApp.User.Email);
    }

    [Fact]
    public async Task GetToken_RefreshesAnExpiredAccessToken() {
        await _app.Authentication.SignUpAsync(AuthApp.NewUsername(), Password);
        var token = _app.Tokens.GetLocalToken();
        // Backdating the expiry by one minute and saving it forces GetTokenAsync to refresh.
        token.ExpiresAtUTC = DateTime.UtcNow.AddMinutes(-1);
        _app.Tokens.SaveToken(token);

        // Runs on a thread with its own synchronization context, which TokenService's refresh
        // needs.
        var refreshed = await AuthApp.OnUiThread(() => _app.Tokens.GetTokenAsync());

        Assert.True(refreshed.IsValid());
        Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
        // The refresh replaces both the access token and the refresh token.
        Assert.NotEqual(token.RefreshToken, refreshed.RefreshToken);
        // The new access token is accepted by the account service.
        Assert.NotNull(await _app.Pro.GetApiUserAsync(refreshed));
    }

    [Fact]
    public async Task GetUser_MakesProOnlyWhenPaid_AndLogsOutLocallyOn401() {
        var name = AuthApp.NewUsername();
        await _app.Authentication.SignUpAsync(name, Password);

        // A signed-up user without payment gets SubscriptionStatus.None and no pro role.
        var unpaid = await _app.Pro.GetApiUserOrCachedAsync(false);

        Assert.True(unpaid.Success);
        Assert.Equal(SubscriptionStatus.None, unpaid.Data.Status);
        Assert.Equal(name, AuthApp.Principal.Identity.Name);
        Assert.False(AuthApp.Principal.IsInRole("pro"));

        // An expiration date 30 days ahead makes the same account Pro on the next fetch.
        await _app.Server.SetUserAsync(name, new { app_metadata = new { signed_up = true, expiration_date = DateTime.UtcNow.AddDays(30) } });
        var paid = await _app.Pro.GetApiUserOrCachedAsync(false);

        Assert.Equal(SubscriptionStatus.Pro, paid.Data.Status);
        Assert.True(AuthApp.Principal.IsInRole("pro"));

        // The account service answers an unknown access token, still marked valid for five
        // minutes, with 401.
        _app.Tokens.SaveToken(new LocalToken { AccessToken = "unknown", ExpiresAtUTC = DateTime.UtcNow.AddMinutes(5) });
        var refused = await _app.Pro.GetApiUserOrCachedAsync(false);

        // The failure is returned, not thrown, and the 401 also logs out locally: the identity is
        // anonymous, the pro role is gone and no token remains.
        Assert.False(refused.Success);
        Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<ApiException>(refused.Exception).StatusCode);
        Assert.IsType<AnonymousIdentity>(AuthApp.Principal.Identity);
        Assert.False(AuthApp.Principal.IsInRole("pro"));
        Assert.Null(_app.Tokens.GetLocalToken());
    }

    [Fact]
    public async Task ResendVerificationEmail_Sends_AndASecondWithinAMinuteIsTooMany() {
        await _app.Authentication.SignUpAsync(AuthApp.NewUsername(), Password);

        await _app.Pro.ResendVerificationEmailAsync();

        // A second request right after the first is refused as too many requests.
        var again = await Assert.ThrowsAsync<UserMessageException>(() => _app.Pro.ResendVerificationEmailAsync());
        Assert.Equal(Resource.Exception_TooManyRequests, again.UserMessage);
    }

    [Fact]
    public async Task Logout_RevokesTheRefreshToken_AndClearsTheSession() {
        await _app.Authentication.SignUpAsync(AuthApp.NewUsername(), Password);
        var refreshToken = _app.Tokens.GetLocalToken().RefreshToken;

        // Logout signs out locally and revokes the refresh token on the server.
        await _app.Authentication.Logout();

        Assert.IsType<AnonymousIdentity>(AuthApp.Principal.Identity);
        Assert.Null(_app.Tokens.GetCachedUser(false));
        Assert.Null(_app.Tokens.GetLocalToken());
        using var client = new HttpClient();
        // Using the old refresh token directly at the token endpoint must now fail with 400.
        using var refresh = await client.PostAsync(_app.Server.BaseUrl + "/realms/obvabex/protocol/openid-connect/token",
            new FormUrlEncodedContent(new Dictionary<string, string> {
                ["client_id"] = "obvabex-desktop", ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken
            }));
        Assert.Equal(HttpStatusCode.BadRequest, refresh.StatusCode);

        // A revoke that cannot reach the server still signs out and deletes the local token.
        await _app.Authentication.SignUpAsync(AuthApp.NewUsername(), Password);
        // Points the revoke endpoint at an unreachable port through the options monitor's current
        // value, which the next logout picks up.
        _app.Services.GetRequiredService<IOptionsMonitor<AuthenticationV3>>().CurrentValue.RevokeEndpoint = "http://127.0.0.1:1/";
        // The revoke failure propagates to the caller, yet the asserts below show the local
        // sign-out already happened.
        await Assert.ThrowsAnyAsync<Exception>(() => _app.Authentication.Logout());
        Assert.IsType<AnonymousIdentity>(AuthApp.Principal.Identity);
        Assert.Null(_app.Tokens.GetLocalToken());
    }

    [Fact]
    public async Task GetPaymentAppLink_AddressesTheWebsitePage_WithTheTokenAndTheReturnAddress() {
        await _app.Authentication.SignUpAsync(AuthApp.NewUsername(), Password);

        var link = await _app.Authentication.GetPaymentAppLink("http://127.0.0.1:44350/");

        // The link targets the handle-apps page of the website configured for the tests.
        Assert.Equal("http://127.0.0.1:5080/handle-apps", link.GetLeftPart(UriPartial.Path));
        // The fragment carries the action and the current access token, and it ends with the
        // return address Base64-encoded from its UTF-8 bytes.
        Assert.StartsWith(Resource.Link_Website + "handle-apps#a=payment&at=" + _app.Tokens.GetLocalToken().AccessToken + "&", link.AbsoluteUri);
        Assert.EndsWith("&ru=" + Convert.ToBase64String("http://127.0.0.1:44350/"u8.ToArray()), link.AbsoluteUri);
        using var client = new HttpClient();
        // The served page reads location.hash, since a URL fragment is never sent to the server.
        Assert.Contains("location.hash", await client.GetStringAsync(_app.Server.BaseUrl + link.AbsolutePath));
    }

    [Fact]
    public async Task LoginWithApple_ExchangesTheIdTokenFromTheBrowser() {
        // The browser object follows the Apple sign-in page back to the loopback listener, and the
        // id token it returns is exchanged for a session.
        await _app.Authentication.LoginWithAppleAsync();

        Assert.Equal("apple-user@example.com", AuthApp.User.Email);
        // Exactly one page was opened, and it was the Apple authorize path.
        Assert.Equal("/apple/auth/authorize", _app.Browser.Opened.Single().AbsolutePath);
    }
}
