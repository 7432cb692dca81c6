/*
 * Builds TrackingService with the "TrackingAnalytics" client, an AuthApp for sign-in and its Pro
 * service, an in-memory settings object and the CSV event logger. It then checks what reaches the
 * server's event list. Events from every test in the collection land in that one list, so each
 * instance stamps its own random local token and reads back only matching events. The tests cover
 * posted fields, country lookup and reuse, dropping a repeated crash, error logging, the logger
 * provider, the CSV file and LocalTokenManager.
 */
using System.Configuration;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using ObvaBex.Desktop.Tracking.CSV;
using ObvaBex.Desktop.Tracking.Interfaces;
using Obvabex.Tests.Auth;
using Xunit;

namespace Obvabex.Tests.Tracking;

/// <summary>
/// The Tracking project wired as App.ConfigureServices wires it: the "TrackingAnalytics" client, the
/// ProService of the Auth project for the geo-IP country, a settings object holding GeoIpCountry and the
/// CSV logger.
/// </summary>
[Collection("Servers")]
public class TrackingTests : IDisposable {
    private readonly AuthApp _app;
    private readonly ServiceProvider _services;
    /// <summary>
    /// A new GUID in "N" form, 32 hex digits, for each test instance. SentEventsAsync filters on
    /// it.
    /// </summary>
    private readonly string _localToken = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Left empty, the country is looked up and then stored here, as the first test checks. Tests
    /// that preset "IT" see that value used as given.
    /// </summary>
    private readonly TrackingSettings _settings = new();

    public TrackingTests(ServerFixture server) {
        _app = new AuthApp(server);
        var services = new ServiceCollection();
        services.AddLogging();
        var trackingConfig = server.Configuration.GetSection(nameof(Analytics)).Get<Analytics>();
        // Every event post goes to a path below Url + "/v2/pluto".
        services.AddHttpClient("TrackingAnalytics", c => c.BaseAddress = new Uri($"{trackingConfig.Url}/v2/pluto"));
        services.AddSingleton<IEventLogger, CSVEventLogger>();
        services.AddSingleton<ITrackingService>(o => new TrackingService(_localToken,
            o.GetService<ILogger<TrackingService>>(),
            o.GetService<IHttpClientFactory>(),
            _app.Pro,
            _settings,
            o.GetService<IEventLogger>()));
        _services = services.BuildServiceProvider();
    }

    public void Dispose() {
        // Logs the AuthApp out locally before disposing its services and this test's provider.
        _app.Tokens.LocalLogout();
        _app.Services.Dispose();
        _services.Dispose();
    }

    private ITrackingService Tracking => _services.GetRequiredService<ITrackingService>();

    private async Task<List<JsonObject>> SentEventsAsync() =>
        (await _app.Server.GetEventsAsync()).Select(e => e.AsObject())
            .Where(e => (string)e["local_token"] == _localToken).ToList();

    [Fact]
    public async Task Track_PostsTheEvent_WithToken_Country_AndSignedInUser() {
        var name = AuthApp.NewUsername();
        await _app.Server.SetUserAsync(name, new { password = "secret123" });
        await _app.Authentication.LoginWithPasswordAsync(name, "secret123");

        await Tracking.TrackAsync(Event.App.Opened("en"));
        // Track returns nothing to await; the next check expects its event to be on the server
        // already when the list is read.
        Tracking.Track(Event.App.Closed("en"));

        var sent = await SentEventsAsync();
        Assert.Equal(new[] { "desktop.app.opened", "desktop.app.closed" }, sent.Select(e => (string)e["event"]));
        var country = (string)sent[0]["country_geo_ip"];
        Assert.False(string.IsNullOrEmpty(country));
        Assert.Equal(country, _settings.GeoIpCountry);
        Assert.Equal(country, (string)sent[1]["country_geo_ip"]);
        Assert.Equal(AuthApp.User.Id, (string)sent[0]["user_id"]);
        // A plain password account with no app_metadata is reported with active_pro false.
        Assert.False((bool)sent[0]["active_pro"]);
    }

    [Fact]
    public async Task Track_ReadsASavedCountry_AndDropsARepeatedCrashWithinTheInterval() {
        _settings.GeoIpCountry = "IT";

        // Two crashes with the message "boom" in a row: only the first is posted, while "other" is
        // still sent. The message travels in custom_string3.
        await Tracking.TrackAsync(Event.App.Crashed("boom"));
        await Tracking.TrackAsync(Event.App.Crashed("boom"));
        await Tracking.TrackAsync(Event.App.Crashed("other"));

        var sent = await SentEventsAsync();
        Assert.Equal(new[] { "boom", "other" }, sent.Select(e => (string)e["custom_string3"]));
        Assert.All(sent, e => Assert.Equal("IT", (string)e["country_geo_ip"]));
        // No one signs in during this test, so user_id is null.
        Assert.Null(sent[0]["user_id"]);
    }

    [Fact]
    public async Task Track_LogsAFailedPost_InsteadOfThrowing() {
        _settings.GeoIpCountry = "IT";
        var logged = new List<LogLevel>();
        var services = new ServiceCollection();
        // RecordingProvider keeps only entries that carry an exception. The expected two Error
        // entries are one from TrackAsync and one from Track.
        services.AddLogging(b => b.AddProvider(new RecordingProvider(logged)));
        // The base address points at a path the server does not serve, so both posts fail.
        services.AddHttpClient("TrackingAnalytics", c => c.BaseAddress = new Uri(_app.Server.BaseUrl + "/no/such/endpoint"));
        using var provider = services.BuildServiceProvider();
        var tracking = new TrackingService(_localToken, provider.GetService<ILogger<TrackingService>>(),
            provider.GetService<IHttpClientFactory>(), _app.Pro, _settings, new CSVEventLogger());

        await tracking.TrackAsync(Event.App.Opened("en"));
        tracking.Track(Event.App.Opened("en"));

        Assert.Equal(new[] { LogLevel.Error, LogLevel.Error }, logged);
    }

    [Fact]
    public async Task TrackingLoggerProvider_SendsErrorsAsCrashes_AndNotInformation() {
        _settings.GeoIpCountry = "IT";
        // The provider forwards only errors. The information entry must not be sent, and the error
        // becomes one crash event whose custom_string3 holds the exception's message.
        var logger = new TrackingLoggerProvider(Tracking).CreateLogger("test");

        logger.LogInformation("just information");
        logger.LogError(new InvalidOperationException("broken"), "failed");
        // The crash is posted without being awaited.
        var sent = await SentEventsAsync();
        // The loop polls every 100 ms for at most 50 rounds, about 5 seconds, until the first
        // event shows up.
        for (var i = 0; i < 50 && sent.Count == 0; i++) {
            await Task.Delay(100);
            sent = await SentEventsAsync();
        }
        // A further 200 ms and a fresh read let a late second event appear, which Assert.Single
        // would then reject.
        await Task.Delay(200);
        sent = await SentEventsAsync();
        var crash = Assert.Single(sent);
        Assert.Equal("desktop.app.crashed", (string)crash["event"]);
        Assert.Equal("broken", (string)crash["custom_string3"]);
    }

    [Fact]
    public async Task CsvEventLogger_AppendsSentEvents_OnlyWhenTheFileExists() {
        _settings.GeoIpCountry = "IT";
        // The CSV logger appends only to a file that already exists, so the test deletes it first
        // to check that nothing is created.
        var path = Path.Combine(Constants.PathToLocalFolder, "events.csv");
        File.Delete(path);

        await Tracking.TrackAsync(Event.App.Opened("en"));
        Assert.False(File.Exists(path));

        try {
            File.WriteAllText(path, "");
            await Tracking.TrackAsync(Event.App.Opened("de"));
            await Tracking.TrackAsync(Event.App.Closed("de"));

            var lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            Assert.Contains("desktop.app.opened", lines[1]);
            Assert.Contains("desktop.app.closed", lines[2]);
        }
        finally {
            // The file is removed even if an assertion fails, so later tests start without it.
            File.Delete(path);
        }
    }

    [Fact]
    public void LocalTokenManager_GivesTheSameToken_KeptInAHiddenFile() {
        // A second manager must return the same token, and the file ".localToken" under the
        // roaming folder path holds that token as its whole content.
        var token = new LocalTokenManager().GetToken();

        Assert.Equal(token, new LocalTokenManager().GetToken());
        Assert.Equal(token, File.ReadAllText(Constants.PathToRoamingFolder + ".localToken"));
    }

    /// <summary>
    /// The setting lives in this instance's property values; nothing here calls Save, so tests
    /// change it directly.
    /// </summary>
    private sealed class TrackingSettings : ApplicationSettingsBase {
        [UserScopedSetting]
        public string GeoIpCountry {
            get => (string)this[nameof(GeoIpCountry)];
            set => this[nameof(GeoIpCountry)] = value;
        }
    }

    /// <summary>
    /// The provider hands out itself as the logger for every category. It records the level of each
    /// entry that has an exception and ignores the rest, and BeginScope returns null.
    /// </summary>
    private sealed class RecordingProvider : ILoggerProvider, ILogger {
        private readonly List<LogLevel> _levels;

        public RecordingProvider(List<LogLevel> levels) => _levels = levels;

        public ILogger CreateLogger(string categoryName) => this;

        public void Dispose() {
        }

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) {
            if (exception != null)
                _levels.Add(logLevel);
        }
    }
}
