/*
 * Body of a token refresh: the refresh token plus client id and grant type, under snake_case JSON
 * names.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class RefreshTokenRequest
{
    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("grant_type")]
    public string GrantType { get; set; }

    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }
}
