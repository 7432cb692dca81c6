/*
 * Opens a URI through the operating system shell.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Desktop.Services
{
    public class UtilitiesService : IUtilitiesService
    {
        private readonly ILogger<UtilitiesService> _logger;

        public UtilitiesService(ILogger<UtilitiesService> logger)
        {
            _logger = logger;
        }

        public Process OpenLink(Uri uri)
        {
            // UseShellExecute lets the shell hand the URI to its registered handler, such as a
            // browser; the returned Process can be null.
            return Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
    }
}
