using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace Obvabex.Tests;

/// <summary>
/// Tests that talk to the outside servers join this collection: [Collection("Servers")].
/// </summary>
[CollectionDefinition("Servers")]
public class ServersCollection : ICollectionFixture<ServerFixture> {
}

/// <summary>
/// Starts the stand-in servers (stubs/Servers) in this process on a free loopback port. State is
/// shared by the whole collection: use fresh user names, and set the configured values a test
/// relies on (ConfigureAsync) in that test.
/// </summary>
public class ServerFixture : IAsyncLifetime {
    private readonly HttpClient _client = new();
    private WebApplication _app;

    /// <summary>
    /// The server's root, e.g. "http://127.0.0.1:41234" (no trailing slash).
    /// </summary>
    public string BaseUrl { get; private set; }

    /// <summary>
    /// The app's Properties/appsettings.json with every URL pointed at this server; bind its
    /// sections as App.ConfigureServices does, e.g. Configuration.GetSection("AppSettings").
    /// </summary>
    public IConfiguration Configuration { get; private set; }

    public async Task InitializeAsync() {
        _app = await Obvabex.Servers.Program.StartAsync("http://127.0.0.1:0");
        BaseUrl = _app.Urls.First().TrimEnd('/');
        _client.BaseAddress = new Uri(BaseUrl);
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .Replace("http://127.0.0.1:5080", BaseUrl);
        Configuration = new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json))).Build();
    }

    public async Task DisposeAsync() {
        _client.Dispose();
        await _app.DisposeAsync();
    }

    /// <summary>
    /// The analytics events posted so far, oldest first, as the program sent them.
    /// </summary>
    public async Task<JsonArray> GetEventsAsync() =>
        JsonNode.Parse(await _client.GetStringAsync("/test/events")).AsArray();

    /// <summary>
    /// The bodies posted to the feedback URL so far, oldest first.
    /// </summary>
    public async Task<List<string>> GetFeedbackAsync() =>
        await _client.GetFromJsonAsync<List<string>>("/test/feedback");

    /// <summary>
    /// The two-factor code last "sent by email" to a user flagged with two_factor.
    /// </summary>
    public Task<string> GetOtpAsync(string username) =>
        _client.GetStringAsync("/test/otp/" + Uri.EscapeDataString(username));

    /// <summary>
    /// Creates or changes an account, e.g. new { password = "secret123", two_factor = true,
    /// email_verified = true, app_metadata = new { ... } }; app_metadata is answered as given.
    /// </summary>
    public Task SetUserAsync(string username, object changes) =>
        PutAsync("/test/users/" + Uri.EscapeDataString(username), changes);

    /// <summary>
    /// Sets the configured values, e.g. new { country = "FR", city, version = "9.0.0",
    /// gateway_timeouts = 1, leanplum_vars = new { ... } }.
    /// </summary>
    public Task ConfigureAsync(object changes) => PutAsync("/test/config", changes);

    private async Task PutAsync(string path, object body) {
        using var response = await _client.PutAsync(path, JsonContent.Create(body, options: new JsonSerializerOptions()));
        response.EnsureSuccessStatusCode();
    }
}
