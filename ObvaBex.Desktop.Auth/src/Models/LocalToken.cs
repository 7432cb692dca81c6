using System;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// The tokens kept in memory and in the cache file, with the UTC times they expire at.
/// </summary>
public class LocalToken
{
    /// <summary>
    /// For the cache reads, which fill the properties from JSON.
    /// </summary>
    public LocalToken() { }

    public LocalToken(TokenResponse response)
    {
        AccessToken = response.AccessToken;
        RefreshToken = response.RefreshToken;
        ExpiresAtUTC = DateTime.UtcNow.AddSeconds(response.ExpiresIn);
        RefreshExpiresAtUTC = DateTime.UtcNow.AddSeconds(response.RefreshExpiresIn);
    }

    public string AccessToken { get; set; }

    public string RefreshToken { get; set; }

    public DateTime ExpiresAtUTC { get; set; }

    public DateTime RefreshExpiresAtUTC { get; set; }

    public bool IsValid()
    {
        return AccessToken != null && DateTime.UtcNow < ExpiresAtUTC;
    }

    public bool RefreshIsValid()
    {
        return RefreshToken != null && DateTime.UtcNow < RefreshExpiresAtUTC;
    }
}
