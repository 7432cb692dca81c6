using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Configuration;
using Xunit;

namespace Obvabex.Tests.Services;

/// <summary>
/// In the servers' collection because the update check reads the same per-user settings file.
/// </summary>
[Collection("Servers")]
public class UserSettingsServiceTests {
    [Fact]
    public void IgnoredVersion_IsKept_AndUpgradeRunsOnce() {
        var service = new UserSettingsService();
        service.Reset();
        Assert.True(new UserSettings().UpgradeRequired);

        service.UpgradeIfNeeded();
        service.SetIgnoredVersion(new Version(2, 4, 1));

        var reloaded = new UserSettingsService();
        Assert.Equal(new Version(2, 4, 1), reloaded.GetIgnoredVersion());
        Assert.False(new UserSettings().UpgradeRequired);
        reloaded.Reset();
    }
}
