// Test-only endpoints of the stand-in servers (no real server has them): read what the program sent
// (analytics events, feedback, the 2FA code "sent by email") and set what only a test may set (an
// account's app_metadata, email_verified and two-factor flag; the configured country, version,
// Leanplum vars and 504 count).
using System.Text.Json.Nodes;

namespace Obvabex.Servers;

internal static class TestEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/test/events", (ServerState state) => Results.Json(state.Events));

        app.MapGet("/test/feedback", (ServerState state) => Results.Json(state.Feedback));

        app.MapGet("/test/otp/{username}", (string username, ServerState state) =>
            state.Accounts.TryGetValue(username, out var account) && account.Otp != null ? Results.Text(account.Otp) : Results.NotFound());

        // Body: {"password"?, "two_factor"?, "email_verified"?, "app_metadata"?, "user_metadata"?};
        // an unknown username is created with the given password.
        app.MapPut("/test/users/{username}", async (string username, HttpRequest request, ServerState state) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();
            var account = state.Accounts.GetOrAdd(username, name => new Account { Username = name, Password = (string)body["password"] });
            if (body["two_factor"] is JsonNode twoFactor)
                account.TwoFactor = (bool)twoFactor;
            if (body["email_verified"] is JsonNode verified)
                account.EmailVerified = (bool)verified;
            if (body["app_metadata"] is JsonObject appMetadata)
                account.AppMetadata = (JsonObject)appMetadata.DeepClone();
            if (body["user_metadata"] is JsonObject userMetadata)
                account.UserMetadata = (JsonObject)userMetadata.DeepClone();
            return Results.Ok();
        });

        // Body: {"country"?, "city"?, "version"?, "gateway_timeouts"?, "leanplum_vars"?}.
        app.MapPut("/test/config", async (HttpRequest request, ServerState state) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? new JsonObject();
            state.Country = (string)body["country"] ?? state.Country;
            state.City = (string)body["city"] ?? state.City;
            state.Version = (string)body["version"] ?? state.Version;
            state.GatewayTimeouts = (int?)body["gateway_timeouts"] ?? state.GatewayTimeouts;
            if (body["leanplum_vars"] is JsonObject vars)
                state.LeanplumVars = (JsonObject)vars.DeepClone();
            return Results.Ok();
        });
    }
}
