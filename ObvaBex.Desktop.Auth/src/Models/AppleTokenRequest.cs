/*
 * Body of a token-exchange request: Newtonsoft writes each property under its snake_case OAuth
 * field name.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

internal class AppleTokenRequest
{
    [JsonProperty("grant_type")]
    public string GrantType { get; set; }

    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("subject_issuer")]
    public string SubjectIssuer { get; set; }

    [JsonProperty("subject_token_type")]
    public string SubjectTokenType { get; set; }

    /// <summary>
    /// The token being exchanged; SubjectIssuer and SubjectTokenType say where it came from and
    /// what kind it is.
    /// </summary>
    [JsonProperty("subject_token")]
    public string SubjectToken { get; set; }

    [JsonProperty("requested_token_type")]
    public string RequestedTokenType { get; set; }
}
