/*
 * Puts Leanplum variables on the server, then reads them through a Refit ILeanplumService client
 * that sends through LeanplumHttpHandler. The values must come back as plain .NET values: a
 * string, a long, and a nested Dictionary<string, object> for an object.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ObvaBex.Desktop.Extensions;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Desktop.Services.Middleware;
using Refit;
using Xunit;

namespace Obvabex.Tests.Services;

[Collection("Servers")]
public class LeanplumServiceTests {
    private readonly ServerFixture _servers;

    public LeanplumServiceTests(ServerFixture servers) {
        _servers = servers;
    }

    [Fact]
    public async Task GetVars_ThroughHandler_ReturnsPlainValues() {
        await _servers.ConfigureAsync(new { leanplum_vars = new { welcome = "hi", count = 3, panel = new { shown = true } } });
        var leanplumConfig = _servers.Configuration.GetSection("Leanplum").Get<LeanplumSettings>();
        var services = new ServiceCollection();
        // The handler gets the configured settings and the fixed token "local-token". Handlers
        // added with AddHttpMessageHandler<T> must be registered as transient.
        services.AddTransient<LeanplumHttpHandler>(p => new LeanplumHttpHandler(leanplumConfig, "local-token"));
        services.AddRefitClient<ILeanplumService>()
            .ConfigureHttpClient(c => c.BaseAddress = new Uri(leanplumConfig.ApiBaseUrl))
            .AddHttpMessageHandler<LeanplumHttpHandler>();

        var response = await services.BuildServiceProvider().GetRequiredService<ILeanplumService>().GetVars();

        Assert.True(response.IsSuccessStatusCode);
        // The answer must hold exactly one response entry, whose Vars carry the variables set
        // above.
        var vars = response.Content.Response.Single().Vars;
        Assert.Equal("hi", vars["welcome"]);
        // The integer 3 comes back as a long, so the comparison uses 3L and not 3.
        Assert.Equal(3L, vars["count"]);
        Assert.Equal(true, Assert.IsType<Dictionary<string, object>>(vars["panel"])["shown"]);
    }
}
