/*
 * Declares access to the ignored version setting and a settings upgrade.
 */
using System;

namespace Obvabex.Desktop.Services.Interfaces;

public interface IUserSettingsService
{
    void SetIgnoredVersion(Version value);

    Version GetIgnoredVersion();

    void UpgradeIfNeeded();
}
