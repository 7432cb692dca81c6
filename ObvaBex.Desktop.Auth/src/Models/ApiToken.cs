using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models
{
    /// <summary>
    /// Property names map to OAuth token response fields through JsonProperty; renaming the C#
    /// properties does not change the wire names.
    /// </summary>
    public class ApiToken
    {
        /// <summary>
        /// Access token for the API, short lived
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Refresh token for keycloak, long lived
        /// </summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
