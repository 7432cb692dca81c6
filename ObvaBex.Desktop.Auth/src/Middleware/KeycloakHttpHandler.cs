using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ObvaBex.Desktop.Extensions.Exceptions;

namespace ObvaBex.Desktop.Auth.Middleware;

/// <summary>
/// Turns the failures of a request to the sign-in server into the exceptions the callers and the retry
/// policy expect: a timeout becomes HttpHandlerException, a failed connection NetworkErrorException.
/// </summary>
public class KeycloakHttpHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        catch (TaskCanceledException ex)
        {
            throw new HttpHandlerException(ex.Message);
        }
        catch (HttpRequestException ex)
        {
            throw new NetworkErrorException(ex.Message);
        }
    }
}
