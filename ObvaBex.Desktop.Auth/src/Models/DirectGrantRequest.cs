/*
 * Body of a sign-in with user name and password; each property is written under the snake_case
 * field name its JsonProperty gives.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class DirectGrantRequest
{
    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("grant_type")]
    public string GrantType { get; set; }
}
