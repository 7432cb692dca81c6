/*
 * Body of a revocation request; TokenTypeHint, sent as token_type_hint, says which kind of token
 * Token holds.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class RevokeTokenRequest
{
    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("token")]
    public string Token { get; set; }

    [JsonProperty("token_type_hint")]
    public string TokenTypeHint { get; set; }
}
