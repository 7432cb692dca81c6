namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// The "AuthenticationV3" section of the configuration: the sign-in server and its endpoints.
/// </summary>
public class AuthenticationV3 {
    public string BaseUrl { get; set; }

    public string ClientId { get; set; }

    public string TokenEndpoint { get; set; }

    public string CreateAccountEndpoint { get; set; }

    public string RevokeEndpoint { get; set; }

    public string AuthorizationEndpoint { get; set; }

    public string AppleAuthBaseUrl { get; set; }

    public string AppleAuthEndpoint { get; set; }
}
