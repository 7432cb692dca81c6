/*
 * Request body holding just the client id and grant type, under their JSON field names.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class ExchangeOldTokenRequest
{
    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("grant_type")]
    public string GrantType { get; set; }
}
