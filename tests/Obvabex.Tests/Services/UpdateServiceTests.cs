/*
 * Builds UpdateService with the configured VersionUrl and a real UserSettingsService, then changes
 * the version the server offers and the ignored version. An offered version one build newer must
 * come back as a three-part string. The same version, ignored, yields an empty string, and so does
 * an offer equal to the current version.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ObvaBex.Desktop.Extensions;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;
using Xunit;

namespace Obvabex.Tests.Services;

[Collection("Servers")]
public class UpdateServiceTests {
    private readonly ServerFixture _servers;

    public UpdateServiceTests(ServerFixture servers) {
        _servers = servers;
    }

    [Fact]
    public async Task NewerVersion_IsOffered_EqualOrIgnoredIsNot() {
        var config = _servers.Configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
        var services = new ServiceCollection();
        services.AddSingleton<IUserSettingsService, UserSettingsService>();
        services.AddTransient<IUpdateService>(provider => new UpdateService(config.VersionUrl, provider.GetService<IUserSettingsService>()));
        var provider = services.BuildServiceProvider();
        var settings = provider.GetRequiredService<IUserSettingsService>();
        // The newer version adds one to Build. For example, current 1.2.3 gives 1.2.4.
        var current = Assembly.GetEntryAssembly().GetName().Version;
        var newer = new Version(current.Major, current.Minor, current.Build + 1);
        // The ignored version is kept in a per-user settings file that outlives the test, so it is
        // cleared before each check that needs none.
        settings.SetIgnoredVersion(null);

        await _servers.ConfigureAsync(new { version = newer + ".7" });
        Assert.Equal(newer.ToString(), await provider.GetRequiredService<IUpdateService>().GetAvailableUpdateAsync());

        // Ignoring exactly the offered version suppresses it, and the answer is an empty string.
        settings.SetIgnoredVersion(newer);
        Assert.Equal(string.Empty, await provider.GetRequiredService<IUpdateService>().GetAvailableUpdateAsync());

        settings.SetIgnoredVersion(null);
        // Offering the current version itself, in three parts, yields no update.
        await _servers.ConfigureAsync(new { version = current.ToString(3) });
        Assert.Equal(string.Empty, await provider.GetRequiredService<IUpdateService>().GetAvailableUpdateAsync());
    }
}
