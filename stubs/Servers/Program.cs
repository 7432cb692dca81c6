// Stands in for every outside server that the program calls (sign-in, account service, geo-IP,
// analytics, the file-task conversion API, the version URL, Leanplum, feedback, the website): one small local
// web program, state in memory. Start: dotnet run --project stubs/Servers -- --urls http://127.0.0.1:5080
namespace Obvabex.Servers;

public static class Program
{
    public static async Task Main(string[] args)
    {
        await using var app = Build(args);
        await app.RunAsync();
    }

    /// <summary>
    /// Starts the stand-in in this process on url ("http://127.0.0.1:0" takes a free port; the bound
    /// address is then in app.Urls). Further args set its options, e.g. "--Servers:Version=2.0.0".
    /// Stop it with StopAsync or DisposeAsync.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string url, params string[] args)
    {
        var app = Build([.. args, "--urls", url, "--Logging:LogLevel:Default=Warning"]);
        await app.StartAsync();
        return app;
    }

    private static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Services.AddSingleton(new ServerState(builder.Configuration.GetSection("Servers")));

        var app = builder.Build();
        SignInEndpoints.Map(app);
        AccountEndpoints.Map(app);
        FileTaskEndpoints.Map(app);
        OtherEndpoints.Map(app);
        TestEndpoints.Map(app);
        return app;
    }
}
