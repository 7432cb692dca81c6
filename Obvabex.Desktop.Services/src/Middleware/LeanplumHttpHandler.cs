/*
 * Adds fixed account and user parameters to the query string of every request passing through an
 * HTTP client pipeline, then hands the request on to the inner handler.
 */
using ObvaBex.Desktop.Extensions;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Obvabex.Desktop.Services.Middleware
{
    public class LeanplumHttpHandler : DelegatingHandler
    {
        private readonly LeanplumSettings _options;
        private readonly string _userId;

        public LeanplumHttpHandler(LeanplumSettings options, string userId)
        {
            _options = options;
            _userId = userId;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Modify the original request
            var uriBuilder = new UriBuilder(request.RequestUri);

            // Parsing keeps the request's existing parameters, and the indexer then replaces any
            // with the same name, so a caller's own userId is overwritten; ToString encodes the
            // values again when the query is rebuilt.
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query["appId"] = _options.AppId;
            query["clientKey"] = _options.ClientKey;
            query["devMode"] = "true";
            query["apiVersion"] = "1.0.6";
            query["userId"] = _userId;
            uriBuilder.Query = query.ToString();
            request.RequestUri = uriBuilder.Uri;

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
