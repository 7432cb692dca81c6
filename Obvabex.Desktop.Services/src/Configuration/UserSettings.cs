using System;
using System.Configuration;

namespace Obvabex.Desktop.Services.Configuration;

public class UserSettings: ApplicationSettingsBase
{
    [UserScopedSetting]
    public Version IgnoredVersion
    {
        get
        {
            // An absent value returns null, meaning no version has been skipped.
            if(this["IgnoredVersion"] != null)
            {
                return ((Version)this["IgnoredVersion"]);
            }
            else
            {
                return null;
            }
        }

        set
        {
            this["IgnoredVersion"] = value;
        }
    }

    [UserScopedSetting]
    public bool UpgradeRequired
    {
        get
        {
            try
            {
                if (this["UpgradeRequired"] != null)
                {
                    return ((bool)this["UpgradeRequired"]);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                string filename = null;
                var error = ex;
                // Walks inner configuration errors until one names the file, so the message can
                // point at the corrupted settings file; filename stays null if none does, and the
                // original error is kept as the cause.
                while (error != null && (filename = error.Filename) == null)
                {
                    error = error.InnerException as ConfigurationErrorsException;
                }
                throw new Exception($"The settings file '{filename ?? "<unknown>"}' seems to be corrupted", error ?? ex);
            }

            // A missing value reads as true, so a fresh or reset settings store is treated as
            // needing an upgrade.
            return true;
        }

        set
        {
            this["UpgradeRequired"] = value;
        }
    }
}
