namespace ObvaBex.Desktop.Auth.Middleware;

/// <summary>
/// Turns the failures of a request to the account service into the same exceptions as
/// KeycloakHttpHandler does.
/// </summary>
public class ProServiceHttpHandler : KeycloakHttpHandler
{
}
