/*
 * Body of an authorization-code token request; the code verifier proves the caller started the
 * sign-in that produced Code.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class TokenRequest
{
    [JsonProperty("grant_type")]
    public string GrantType { get; set; }

    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("code_verifier")]
    public string CodeVerifier { get; set; }

    /// <summary>
    /// The JSON name is redirect_uri, not the property's name.
    /// </summary>
    [JsonProperty("redirect_uri")]
    public string RedirectUrl { get; set; }

    [JsonProperty("scope")]
    public string Scope { get; set; }
}
