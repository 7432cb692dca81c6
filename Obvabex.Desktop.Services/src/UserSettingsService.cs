/*
 * Exposes one user settings store: the ignored update version and a one-time settings upgrade.
 */
using Obvabex.Desktop.Services.Configuration;
using Obvabex.Desktop.Services.Interfaces;
using System;

namespace Obvabex.Desktop.Services
{
    public class UserSettingsService : IUserSettingsService
    {
        private readonly UserSettings _userSettings;

        public UserSettingsService()
        {
            _userSettings = new UserSettings();
        }

        /// <summary>
        /// Saves right away, so the choice persists without a separate save call.
        /// </summary>
        public void SetIgnoredVersion(Version value)
        {
            _userSettings.IgnoredVersion = value;
            _userSettings.Save();
        }

        public Version GetIgnoredVersion()
        {
            return _userSettings.IgnoredVersion;
        }

        /// <summary>
        /// Clearing and saving the flag after Upgrade keeps later calls from repeating it.
        /// </summary>
        public void UpgradeIfNeeded()
        {
            if (_userSettings.UpgradeRequired)
            {
                _userSettings.Upgrade();
                _userSettings.UpgradeRequired = false;
                _userSettings.Save();
            }
        }

        public void Reset()
        {
            _userSettings.Reset();
        }
    }
}
