using System;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// The user stored in the legacy cookie file.
/// </summary>
public class User
{
    public User(string id, string email, bool isPro, DateTime cookieExpiryDate)
    {
        Id = id;
        Email = email;
        IsPro = isPro;
        CookieExpiryDate = cookieExpiryDate;
    }

    public string Id { get; }

    public string Email { get; }

    public bool IsPro { get; }

    public DateTime CookieExpiryDate { get; }
}
