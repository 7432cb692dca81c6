/*
 * Reads the signed-in user's state from the current thread's principal and notifies bindings and
 * the messenger when it changes. Every user property is computed on each read, so views refresh
 * only after RaiseAuthenticationStatusChanged is called. UpdateAuthenticationStateAsync refreshes
 * an authenticated user through the pro service, optionally after a ping. A failed refresh is
 * reported with a log entry, a toast and a tracking event. For a user who is not authenticated, it
 * tries to sign in from an older token.
 */
using GalaSoft.MvvmLight;
using ObvaBex.Desktop.Auth.Models;
using ObvaBex.Desktop.Auth.Services;
using Microsoft.Extensions.Logging;
using Obvabex.Application.Models;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services;

public class SessionService : ViewModelBase, ISessionService
{
    private readonly IAuthenticationService _authenticationService;
    private readonly IProService _proService;
    private readonly ITrackingService _trackingService;
    private readonly ILogger<SessionService> _logger;
    public SessionService(IAuthenticationService authenticationService, IProService proService,
        ITrackingService trackingService, ILogger<SessionService> logger)
    {
        _authenticationService = authenticationService;
        _trackingService = trackingService;

        _proService = proService;

        _logger = logger;
    }

    public void RaiseAuthenticationStatusChanged()
    {
        RaisePropertyChanged(nameof(IsAuthenticated));
        RaisePropertyChanged(nameof(IsProUser));
        RaisePropertyChanged(nameof(IsAnonymous));
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(Email));
        RaisePropertyChanged(nameof(ProfileLetter));
        RaisePropertyChanged(nameof(EmailVerified));

        // The message carries the current IsAuthenticated value.
        MessengerInstance.Send(new Messenger.MessengerNotification<bool>(IsAuthenticated, Messenger.MessengerEnum.AuthenticationChanged));
    }

    /// <summary>
    /// This is null when there is no principal or when its identity is not a UserIdentity. Email
    /// behaves the same way, and EmailVerified falls back to false.
    /// </summary>
    public string UserId => (Thread.CurrentPrincipal?.Identity as UserIdentity)?.Id;
    public string Name => Thread.CurrentPrincipal?.Identity?.Name;
    public string Email => (Thread.CurrentPrincipal?.Identity as UserIdentity)?.Email;
    public bool EmailVerified => (Thread.CurrentPrincipal?.Identity as UserIdentity)?.EmailVerified ?? false;
    public string ProfileLetter
    {
        get
        {
            string userName = Thread.CurrentPrincipal?.Identity?.Name;
            // An empty or whitespace-only name gives an empty string. For example, "user" gives
            // "U".
            if (string.IsNullOrWhiteSpace(userName) == false && userName.Length > 0)
            {
                return userName.Substring(0, 1).ToUpperInvariant();
            }
            return string.Empty;
        }
    }

    public bool IsAuthenticated => 
        Thread.CurrentPrincipal != null && Thread.CurrentPrincipal.Identity is not AnonymousIdentity;
    public bool IsProUser => Thread.CurrentPrincipal != null && Thread.CurrentPrincipal.IsInRole("pro");
    public bool IsAnonymous => !IsAuthenticated;

    public async Task UpdateAuthenticationStateAsync(bool checkNetwork = false)
    {
        if (IsAuthenticated)
        {
            try
            {
                if (checkNetwork)
                {
                    using var ping = new Ping();
                    // The ping waits up to 3000 ms.
                    PingReply reply = await ping.SendPingAsync("service.example", 3000);
                    var isNetworkAvailable = reply.Status == IPStatus.Success;
                    if (!isNetworkAvailable)
                    {
                        // Returning here still runs the finally block, so the notices are raised
                        // but no refresh is tried.
                        return;
                    }
                }

                var response = await _proService.GetApiUserOrCachedAsync(false);
                // A null response and an unsuccessful one are both treated as a failure. The
                // exception is logged only when one is present.
                if (response == null || !response.Success)
                {
                    if(response?.Exception == null)
                    {
                        _logger.LogError("Couldn't update or get cached user, user has been logged out");

                    }
                    else
                    {
                        _logger.LogError(response.Exception, "Couldn't update or get cached user, user has been logged out");
                    }

                    ToastModel.ShowSimpleError(Resource.Authentication_LoggedOut);

                    // The tracking call is not awaited.
                    _trackingService.TrackAsync(Event.User.LoggedOut((int)LogoutReason.Unauthorised));
                }
            }
            catch (PingException)
            {
                // Offline or the host name does not resolve: the update is skipped as for a failed
                // ping.
            }
            finally
            {
                // This runs on every path through the try, including the early return, the caught
                // ping failure and any exception that escapes.
                RaiseAuthenticationStatusChanged();
            }
        }
        else
        {
            try
            {
                // The notices are raised only when this returns true. Exceptions other than the
                // one caught below propagate to the caller.
                var loggedIn = await _authenticationService.TryAuthenticateFromOldToken();
                if (loggedIn)
                {
                    RaiseAuthenticationStatusChanged();
                }
            }
            catch (ObvaBex.Desktop.Extensions.Exceptions.ExchangeOldTokenException)
            {
                ToastModel.ShowSimpleError(Resource.Authentication_LoggedOut);
            }
        }
    }

}
