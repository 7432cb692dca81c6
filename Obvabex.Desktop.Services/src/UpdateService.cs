/*
 * Checks a version URL for a newer release: the fetched text and the entry assembly's version are
 * both cut to three parts, and a newer remote version is offered unless the user ignored it or the
 * app has a Store identity.
 */
using Obvabex.Desktop.Services.Interfaces;
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;

namespace Obvabex.Desktop.Services
{
    /// <summary>
    /// Tool to check for available program updates
    /// </summary>
    public class UpdateService : IUpdateService
    {
        private readonly string _versionUrl;
        private readonly IUserSettingsService _userSettingsService;

        public UpdateService(string versionUrl, IUserSettingsService userSettingsService)
        {
            _versionUrl = versionUrl;
            _userSettingsService = userSettingsService;
        }

        public async Task<Version> GetLatestVersionAsync()
        {
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(_versionUrl);

                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(response.HttpRequestExceptionErrorMessage());

                // TrimEnd drops a trailing newline; malformed text makes the Version constructor
                // throw, and ToString(3) below throws for fewer than three parts, such as "2.4".
                Version tmpVer = new Version((await response.Content.ReadAsStringAsync()).TrimEnd());

                return new Version(tmpVer.ToString(3));
            }
        }

        public async Task<string> GetAvailableUpdateAsync()
        {
            //Don't check for updates in MS Store
            if (AppModelManager.IsStoreIdentity)
            {
                return string.Empty;
            }

            Version latest = await GetLatestVersionAsync();
            Version current = GetEntryAssemblyVersion();

            if (latest.CompareTo(current) > 0)
            {
                Version ignore = _userSettingsService.GetIgnoredVersion();

                if (ignore == null)
                    return latest.ToString();

                // An ignored version only hides releases up to it: latest 2.5.0 with ignored 2.5.0
                // gives empty, with ignored 2.4.9 gives "2.5.0".
                if (latest.CompareTo(ignore) > 0)
                    return latest.ToString();
            }

            return string.Empty;
        }

        private Version GetEntryAssemblyVersion()
        {
            return new Version(Assembly.GetEntryAssembly().GetName().Version.ToString(3));
        }
    }
}
