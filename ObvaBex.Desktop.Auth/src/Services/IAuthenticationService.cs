/*
 * Every member is asynchronous; the link getters take forceRefresh, and the external-provider and
 * payment calls take a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObvaBex.Desktop.Auth.Models;

namespace ObvaBex.Desktop.Auth.Services;

/// <summary>
/// Sign-up, the ways to log in and out, and the links into the account website.
/// </summary>
public interface IAuthenticationService
{
    Task SignUpAsync(string username, string password);
    Task LoginWithPasswordAsync(string username, string password);
    Task LoginWithTwoFactorAsync(string email, string token, string verificationCode);
    Task LoginWithExternalProviderAsync(string provider, CancellationToken token);
    Task LoginWithAppleAsync();
    Task Logout();
    Task<bool> TryAuthenticateFromOldToken();
    Task RedirectToPaymentAsync(CancellationToken token);
    /// <summary>
    /// GetAppLink returns the link as a string, while the profile and payment getters return a Uri.
    /// </summary>
    Task<string> GetAppLink(AppLinkAction action, bool forceRefresh = false);
    Task<Uri> GetProfileAppLink(ProfileAppLinkSection section, bool forceRefresh = false);
    /// <summary>
    /// The default redirect is a loopback address on port 44350 of this machine.
    /// </summary>
    Task<Uri> GetPaymentAppLink(string redirectUrl = "http://127.0.0.1:44350/", bool forceRefresh = false);
}
