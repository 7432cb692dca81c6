using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// OAuth token response: the tokens of ApiToken and their lifetimes in seconds.
/// </summary>
public class TokenResponse : ApiToken
{
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("refresh_expires_in")]
    public int RefreshExpiresIn { get; set; }
}
