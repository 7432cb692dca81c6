using System.Security.Principal;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// The signed-in user as the principal's identity. Built without a user it is anonymous: not
/// authenticated and without an id.
/// </summary>
public class UserIdentity : IIdentity
{
    public UserIdentity() { }

    public UserIdentity(LocalUser user)
    {
        Id = user.Id;
        Email = user.Email;
        EmailVerified = user.EmailVerified;
        // Statuses that grant the Pro tools; Canceled, Expired and None do not.
        IsPro = user.Status is SubscriptionStatus.Pro or SubscriptionStatus.FreePro or SubscriptionStatus.InTrial or SubscriptionStatus.GracePeriod;
        IsAuthenticated = true;
    }

    public string Id { get; }

    public string Email { get; }

    public bool EmailVerified { get; }

    public bool IsPro { get; }

    public string Name => Email;

    public bool IsAuthenticated { get; }

    public string AuthenticationType => IsAuthenticated ? "Keycloak" : null;
}
