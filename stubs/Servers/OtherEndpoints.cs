// Stands in for the analytics server (POST {Analytics:Url}/v2/pluto, events kept for /test/events),
// the version URL (AppSettings:VersionUrl, the configured version as plain text) and Leanplum
// (GET {Leanplum:ApiBaseUrl}/api?action=getVars..., the configured variables), and the website's home page
// and the pages that the Link_* translations address: a plain page each; handle-apps, the account and billing
// pages, changes no account and, when its fragment carries ru (the app's return address in base64), links back.
using System.Text.Json.Nodes;

namespace Obvabex.Servers;

internal static class OtherEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/analytics/v2/pluto", async (HttpRequest request, ServerState state) =>
        {
            using var reader = new StreamReader(request.Body);
            if (JsonNode.Parse(await reader.ReadToEndAsync()) is not JsonArray events)
                return Results.BadRequest();
            foreach (var analyticsEvent in events)
                state.Events.Enqueue(analyticsEvent?.DeepClone());
            return Results.Ok();
        });

        app.MapGet("/version", (ServerState state) => Results.Text(state.Version));

        app.MapGet("/api", (HttpRequest request, ServerState state) =>
        {
            if (request.Query["action"] != "getVars" || string.IsNullOrEmpty(request.Query["appId"]) || string.IsNullOrEmpty(request.Query["clientKey"])
                || string.IsNullOrEmpty(request.Query["userId"]))
                return Results.Json(new { response = new[] { new { success = false, error = new { message = "Invalid action or app keys" } } } }, statusCode: 400);
            return Results.Json(new { response = new[] { new { success = true, vars = state.LeanplumVars } } });
        });

        app.MapGet("/{page:regex(^(handle-apps|download|support|privacy|terms|licenses)$)?}", (string page) => Results.Content(
            $"<!DOCTYPE html><html><head><title>{page ?? "Obvabex"}</title></head><body><h1>{page ?? "Obvabex"}</h1><script>" +
            "var ru = location.hash.split('&').find(p => p.startsWith('ru='));" +
            "if (ru) { var back = document.createElement('a'); back.href = atob(ru.substring(3)); back.textContent = 'Return to the app'; document.body.appendChild(back); }" +
            "</script></body></html>", "text/html"));
    }
}
