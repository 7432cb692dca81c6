using System.Security.Principal;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// Installed as the default thread principal at start-up; sign-in and sign-out swap its identity.
/// </summary>
public class UserPrincipal : IPrincipal
{
    public IIdentity Identity { get; set; }

    /// <summary>
    /// Only the "pro" role exists, held by an identity whose subscription grants Pro.
    /// </summary>
    public bool IsInRole(string role)
    {
        return role == "pro" && Identity is UserIdentity { IsPro: true };
    }
}
