using System;
using System.Threading.Tasks;

namespace Obvabex.Desktop.Services.Interfaces;

public interface IUpdateService
{
    /// <summary>
    /// Callers can compare this with the ignored version from user settings.
    /// </summary>
    Task<Version> GetLatestVersionAsync();

    /// <summary>
    /// Gets the URL of the available upgrade from the update server, if there is one.
    /// </summary>
    /// <returns>URL to the installer for the latest version, if there is a new version. NULL otherwise.</returns>
    Task<string> GetAvailableUpdateAsync();
}
