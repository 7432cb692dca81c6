using System;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// The user last fetched from the account service, cached for offline starts.
/// </summary>
public class LocalUser
{
    /// <summary>
    /// How long a cached user stays usable without reaching the account service.
    /// </summary>
    public const int MAX_OFFLINE_DAYS = 10;

    public LocalUser(string id, string email, SubscriptionStatus status, bool emailVerified)
    {
        Id = id;
        Email = email;
        Status = status;
        EmailVerified = emailVerified;
    }

    public string Id { get; set; }

    public string Email { get; set; }

    public SubscriptionStatus Status { get; set; }

    public bool EmailVerified { get; set; }

    /// <summary>
    /// When the account service confirmed this user; read back from the cache file.
    /// </summary>
    public DateTime CachedAtUTC { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// False once the user has been offline too long.
    /// </summary>
    public bool IsValid()
    {
        return DateTime.UtcNow - CachedAtUTC < TimeSpan.FromDays(MAX_OFFLINE_DAYS);
    }
}
