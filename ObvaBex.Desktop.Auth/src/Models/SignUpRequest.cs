/*
 * Body of an account creation: user name, password and client id under their JSON field names.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class SignUpRequest
{
    [JsonProperty("username")]
    public string Username { get; set; }

    [JsonProperty("password")]
    public string Password { get; set; }

    [JsonProperty("client_id")]
    public string ClientId { get; set; }
}
