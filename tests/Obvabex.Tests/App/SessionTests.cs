/*
 * Resolves ISessionService from AppServices.Create over the shared server configuration. It
 * watches the default messenger for AuthenticationChanged messages, whose bool content says
 * whether the user is now signed in. Each test first installs an anonymous principal on the
 * current thread, then changes the identity or the server state. It checks what the session
 * reports and how many change messages were sent. The last test builds a SessionService over the
 * AuthApp services, so a real sign-in and a refused refresh go through them.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.DependencyInjection;
using ObvaBex.Desktop.Auth.Models;
using Obvabex.Application.Messenger;
using Obvabex.Application.Services;
using Obvabex.Tests.Auth;
using Xunit;

namespace Obvabex.Tests.App;

[Collection("Servers")]
public class SessionTests : IDisposable {
    private readonly ServerFixture _servers;
    /// <summary>
    /// Disposed with the test instance, so singletons from one test do not carry into the next.
    /// </summary>
    private readonly ServiceProvider _provider;
    private readonly List<MessengerNotification<bool>> _authenticationChanges = new();

    public SessionTests(ServerFixture servers) {
        _servers = servers;
        _provider = AppServices.Create(servers.Configuration);
        Messenger.Default.Register<MessengerNotification<bool>>(this, m => {
            if (m.Type == MessengerEnum.AuthenticationChanged)
                _authenticationChanges.Add(m);
        });
    }

    public void Dispose() {
        Messenger.Default.Unregister(this);
        _provider.Dispose();
    }

    /// <summary>
    /// As App.CheckAuthState at start: an anonymous user until someone signs in.
    /// </summary>
    private static void InstallPrincipal() =>
        Thread.CurrentPrincipal = new UserPrincipal { Identity = new AnonymousIdentity() };

    [Fact]
    public void SignedInUser_ComesFromThePrincipal_ProOnlyWithASubscription() {
        InstallPrincipal();
        // Resolved after the principal is installed; the later identity swaps show up without
        // resolving the session again.
        var session = _provider.GetRequiredService<ISessionService>();
        Assert.False(session.IsAuthenticated);
        Assert.True(session.IsAnonymous);

        // As ProService.Authenticate does after a sign-in.
        ((UserPrincipal)Thread.CurrentPrincipal).Identity = new UserIdentity(new LocalUser("42", "sam@example.com", SubscriptionStatus.Canceled, true));
        session.RaiseAuthenticationStatusChanged();

        Assert.True(session.IsAuthenticated);
        // The expected profile letter is the first letter of the address, upper-cased.
        Assert.Equal(("42", "sam@example.com", "S", true), (session.UserId, session.Email, session.ProfileLetter, session.EmailVerified));
        // A canceled subscription is signed in but not pro.
        Assert.False(session.IsProUser);
        // Only the explicit raise sent a message, and it carries true for a signed-in user.
        Assert.True(Assert.Single(_authenticationChanges).Content);

        ((UserPrincipal)Thread.CurrentPrincipal).Identity = new UserIdentity(new LocalUser("42", "sam@example.com", SubscriptionStatus.InTrial, true));
        // No raise happens here, yet IsProUser turns true for InTrial, so the session reads the
        // current principal on each access.
        Assert.True(session.IsProUser);
    }

    [Fact]
    public async Task NetworkCheckedUpdate_WhenTheHostDoesNotResolve_IsSkippedQuietly() {
        InstallPrincipal();
        ((UserPrincipal)Thread.CurrentPrincipal).Identity = new UserIdentity(new LocalUser("42", "sam@example.com", SubscriptionStatus.Canceled, true));
        var session = _provider.GetRequiredService<ISessionService>();

        // The configured host does not resolve, so the network check is skipped; the user stays
        // signed in and one change message with true is still sent.
        await session.UpdateAuthenticationStateAsync(checkNetwork: true);

        Assert.True(session.IsAuthenticated);
        Assert.True(Assert.Single(_authenticationChanges).Content);
    }

    [Fact]
    public async Task RefreshRefusedByTheServer_LogsTheUserOut_AndTellsTheApp() {
        InstallPrincipal();
        var auth = new AuthApp(_servers);
        // ActivatorUtilities takes the authentication and pro services from AuthApp and fills the
        // remaining constructor parameters from the provider.
        var session = ActivatorUtilities.CreateInstance<SessionService>(_provider, auth.Authentication, auth.Pro);
        var email = AuthApp.NewUsername();
        // signed_up in the app metadata is what makes the account pro right after the login.
        await _servers.SetUserAsync(email, new { password = "secret123", app_metadata = new { signed_up = true } });
        await auth.Authentication.LoginWithPasswordAsync(email, "secret123");
        Assert.True(session.IsProUser);
        using (var client = new HttpClient()) {
            // The revoke address comes from configuration; revoking the stored refresh token makes
            // the session's next refresh fail on the server.
            var revoke = _servers.Configuration["AuthenticationV3:BaseUrl"].TrimEnd('/') + _servers.Configuration["AuthenticationV3:RevokeEndpoint"];
            var content = new FormUrlEncodedContent(new Dictionary<string, string> { ["token"] = auth.Tokens.GetLocalToken().RefreshToken });
            (await client.PostAsync(revoke, content)).EnsureSuccessStatusCode();
        }

        // Without checkNetwork the update reaches the refresh; the refusal signs the user out and
        // sends one change message with false.
        await session.UpdateAuthenticationStateAsync();

        Assert.False(session.IsAuthenticated);
        Assert.False(session.IsProUser);
        Assert.False(Assert.Single(_authenticationChanges).Content);
    }
}
