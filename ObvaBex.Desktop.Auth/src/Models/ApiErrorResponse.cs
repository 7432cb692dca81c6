using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// Error body of the sign-in server; Token carries the second-factor token.
/// </summary>
internal class ApiErrorResponse
{
    [JsonProperty("error")]
    public string Error { get; set; }

    [JsonProperty("error_description")]
    public string ErrorDescription { get; set; }

    [JsonProperty("mfa_token")]
    public string Token { get; set; }
}
