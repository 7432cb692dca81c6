using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ObvaBex.Desktop.Auth.Middleware;
using ObvaBex.Desktop.Auth.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using ObvaBex.Desktop.Tracking.CSV;
using ObvaBex.Desktop.Tracking.Interfaces;
using Obvabex.Application.Services;
using Obvabex.Desktop.Services;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Tests.App;

/// <summary>
/// The app's services without its windows, registered as App.ConfigureServices registers them,
/// against the configuration of the stand-in servers.
/// </summary>
internal static class AppServices {
    public static ServiceProvider Create(IConfiguration configuration) {
        var services = new ServiceCollection();
        services.AddLogging();
        services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));
        services.Configure<AuthenticationV3>(configuration.GetSection(nameof(AuthenticationV3)));
        // These bound copies are read once, here, to build client base addresses. Later changes to
        // the configuration do not move the clients, while services that take IOptions see values
        // from the same sections.
        var config = configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
        var authConfig = configuration.GetSection(nameof(AuthenticationV3)).Get<AuthenticationV3>();
        var trackingConfig = configuration.GetSection(nameof(Analytics)).Get<Analytics>();

        services.AddHttpClient("TrackingAnalytics", c => c.BaseAddress = new Uri($"{trackingConfig.Url}/v2/pluto"));
        services.AddHttpClient("TrackingAuthentication", c => c.BaseAddress = new Uri($"{trackingConfig.Url}/v1/token"));
        // The local token is read once, before the provider exists, and then captured by the
        // tracking factory below. Every TrackingService this provider creates therefore gets the
        // same value.
        var localToken = new LocalTokenManager().GetToken();
        // Dependencies resolved with GetService give null when the type is not registered, rather
        // than throwing. Since ITrackingService is a singleton, this factory runs only on its
        // first request.
        services.AddSingleton<ITrackingService>(o => new TrackingService(localToken,
            o.GetService<ILogger<TrackingService>>(),
            o.GetService<IHttpClientFactory>(),
            o.GetService<IProService>(),
            Obvabex.Application.Properties.Settings.Default,
            o.GetService<IEventLogger>()));
        services.AddTransient<IModalService>(o => new ModalService(o.GetService<ITrackingService>()));
        services.AddTransient<IUtilitiesService>(o => new UtilitiesService(o.GetService<ILogger<UtilitiesService>>()));
        services.AddTransient<IFeedbackService>(o => new FeedbackService(
            o.GetService<ISessionService>(),
            o.GetService<Microsoft.Extensions.Options.IOptions<AppSettings>>(),
            o.GetService<ILogger<FeedbackService>>()));
        // The handlers are transient because the HTTP client factory builds a new handler chain
        // for each pipeline it creates.
        services.AddTransient<KeycloakHttpHandler>();
        services.AddTransient<ProServiceHttpHandler>();
        services.AddHttpClient(Constants.KeycloakHttpClientName, c => c.BaseAddress = new Uri(authConfig.BaseUrl))
            .AddHttpMessageHandler<KeycloakHttpHandler>();
        services.AddSingleton<IAuthenticationService, AuthenticationService>();
        services.AddSingleton<ITokenService, TokenService>();
        services.AddSingleton<ICacheService, CacheService>();
        services.AddHttpClient(Constants.ProServiceHttpClientName, c => c.BaseAddress = new Uri(config.ApiBasePath))
            .AddHttpMessageHandler<ProServiceHttpHandler>();
        services.AddSingleton<IProService, ProService>();
        services.AddSingleton<IEventLogger, CSVEventLogger>();
        services.AddSingleton<ISessionService, SessionService>();
        services.AddSingleton<IDocumentStorageService, DocumentStorageService>();
        services.AddSingleton<INotificationService, NotificationService>();
        // Nothing is resolved until a test asks for it, so errors in a factory surface only at
        // that first request.
        return services.BuildServiceProvider();
    }
}
