using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ObvaBex.Desktop.Auth.Middleware;
using ObvaBex.Desktop.Auth.Models;
using ObvaBex.Desktop.Auth.Services;
using ObvaBex.Desktop.Extensions;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Tests.Auth;

/// <summary>
/// The Auth project wired as App.ConfigureServices wires it (options, the Keycloak and ProService named
/// clients with their handlers, the services; without the retry policy), against the stand-in
/// servers. The browser is a stand-in that follows the sign-in pages back to the loopback listener.
/// Off Windows, DPAPI is missing, so a plain JSON cache takes CacheService's place.
/// </summary>
public sealed class AuthApp {
    static AuthApp() {
        // As App.CheckAuthState does at start-up; the default principal can be set once per process.
        try {
            AppDomain.CurrentDomain.SetThreadPrincipal(new UserPrincipal { Identity = new AnonymousIdentity() });
        }
        catch (SystemException) {
        }
    }

    public AuthApp(ServerFixture server) {
        Server = server;
        Browser.ServerBaseUrl = server.BaseUrl;
        var configuration = server.Configuration;
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));
        var config = configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
        var authConfig = configuration.GetSection(nameof(AuthenticationV3)).Get<AuthenticationV3>();
        services.AddSingleton<IUtilitiesService>(Browser);
        services.AddTransient<KeycloakHttpHandler>();
        services.AddTransient<ProServiceHttpHandler>();
        services.AddHttpClient(Constants.KeycloakHttpClientName, c => c.BaseAddress = new Uri(authConfig.BaseUrl ?? ""))
            .AddHttpMessageHandler<KeycloakHttpHandler>();
        services.Configure<AuthenticationV3>(configuration.GetSection(nameof(AuthenticationV3)));
        services.AddSingleton<IAuthenticationService, AuthenticationService>();
        services.AddSingleton<ITokenService, TokenService>();
        if (OperatingSystem.IsWindows())
            services.AddSingleton<ICacheService, CacheService>();
        else
            services.AddSingleton<ICacheService, PlainCacheService>();
        services.AddHttpClient(Constants.ProServiceHttpClientName, c => c.BaseAddress = new Uri(config.ApiBasePath ?? ""))
            .AddHttpMessageHandler<ProServiceHttpHandler>();
        services.AddSingleton<IProService, ProService>();
        Services = services.BuildServiceProvider();
        // Every test starts signed out.
        Tokens.LocalLogout();
    }

    public ServerFixture Server { get; }
    public ServiceProvider Services { get; }
    public BrowserStandIn Browser { get; } = new();
    public IAuthenticationService Authentication => Services.GetRequiredService<IAuthenticationService>();
    public IProService Pro => Services.GetRequiredService<IProService>();
    public ITokenService Tokens => Services.GetRequiredService<ITokenService>();
    public static UserPrincipal Principal => (UserPrincipal)Thread.CurrentPrincipal;
    public static UserIdentity User => Thread.CurrentPrincipal.Identity as UserIdentity;

    public static string NewUsername() => $"{Guid.NewGuid():N}@example.com";

    /// <summary>
    /// Runs the call on a thread with its own synchronization context, as the app's UI thread does
    /// (TokenService schedules the refresh on the current context and holds a mutex across it).
    /// </summary>
    public static Task<T> OnUiThread<T>(Func<Task<T>> call) {
        var done = new TaskCompletionSource<T>();
        var context = new UiContext();
        var thread = new Thread(() => {
            SynchronizationContext.SetSynchronizationContext(context);
            context.Post(async _ => {
                try {
                    done.SetResult(await call());
                }
                catch (Exception e) {
                    done.SetException(e);
                }
                context.Queue.CompleteAdding();
            }, null);
            foreach (var (callback, state) in context.Queue.GetConsumingEnumerable())
                callback(state);
        });
        thread.Start();
        return done.Task;
    }

    private sealed class UiContext : SynchronizationContext {
        public BlockingCollection<(SendOrPostCallback, object)> Queue { get; } = new();

        public override void Post(SendOrPostCallback d, object state) {
            if (!Queue.IsAddingCompleted)
                Queue.Add((d, state));
        }
    }

    /// <summary>
    /// CacheService without DPAPI: the same JSON reads and writes, at the same paths.
    /// </summary>
    private sealed class PlainCacheService : ICacheService {
        public void SaveFileContent<T>(T content, string filePath) =>
            File.WriteAllText(filePath, JsonConvert.SerializeObject(content), Encoding.UTF8);

        public T ReadFileContent<T>(string filePath) =>
            File.Exists(filePath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath)) : default;

        public async Task<T> ReadFileContentAsync<T>(string filePath) =>
            File.Exists(filePath)
                ? JsonConvert.DeserializeObject<T>(await File.ReadAllTextAsync(filePath),
                    new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor })
                : default;
    }

    /// <summary>
    /// Opens the sign-in page the program hands over and follows its redirect back to the program's
    /// loopback listener. AuthenticationService drops the port of the sign-in address
    /// (UriBuilder Port = -1), so the stand-in server's port is put back first.
    /// </summary>
    public sealed class BrowserStandIn : IUtilitiesService {
        public List<Uri> Opened { get; } = new();
        public Task<string> Visit { get; private set; }
        public string ServerBaseUrl { get; set; }

        public Process OpenLink(Uri uri) {
            Opened.Add(uri);
            Visit = Task.Run(async () => {
                using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var page = new UriBuilder(uri) { Port = new Uri(ServerBaseUrl).Port }.Uri;
                using var answer = await client.GetAsync(page);
                return await client.GetStringAsync(answer.Headers.Location);
            });
            return null;
        }
    }
}
