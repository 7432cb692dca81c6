// Stands in for the account service (AccountUrl, SendEmailUrl, GeoIpUrl and FeedbackUrl of the
// AppSettings section): the signed-in user as {"success","data"}, the verification email, the
// geo-IP country and the feedback inbox. Billing is not rebuilt: every account answers with an
// empty app_metadata (no subscription) unless a test sets another through /test/users.
using System.Text.Json.Nodes;

namespace Obvabex.Servers;

internal static class AccountEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/account/user", (HttpRequest request, ServerState state) =>
        {
            var account = Bearer(request, state);
            if (account == null)
                return Unauthorized();
            return Results.Json(new
            {
                success = true,
                data = new
                {
                    user_id = account.Id,
                    email = account.Username,
                    email_verified = account.EmailVerified,
                    user_metadata = account.UserMetadata,
                    app_metadata = account.AppMetadata
                }
            });
        });

        app.MapPost("/account/send-email", (HttpRequest request, ServerState state) =>
        {
            var account = Bearer(request, state);
            if (account == null)
                return Unauthorized();
            // One email a minute for each account.
            if (DateTime.UtcNow - account.LastEmailSentUtc < TimeSpan.FromMinutes(1))
                return Results.Json(new { success = false, data = new { error = "too_many_requests" } }, statusCode: 429);
            account.LastEmailSentUtc = DateTime.UtcNow;
            return Results.Json(new { success = true });
        });

        app.MapGet("/account/geoip", (ServerState state) =>
            Results.Json(new { success = true, data = new { country = state.Country, city = state.City } }));

        // Feedback {"type":"feedback","email","text",...} or a rating {"type":"rating","tool","rating","comment",...}.
        app.MapPost("/feedback", async (HttpRequest request, ServerState state) =>
        {
            using var reader = new StreamReader(request.Body);
            var body = await reader.ReadToEndAsync();
            JsonNode feedback = null;
            try
            {
                feedback = JsonNode.Parse(body);
            }
            catch (System.Text.Json.JsonException)
            {
                // Kept as sent: only a JSON feedback form is checked.
            }
            if ((string)feedback?["type"] == "feedback" && (string.IsNullOrWhiteSpace((string)feedback["email"]) || string.IsNullOrWhiteSpace((string)feedback["text"])))
                return Results.Json(new { success = false, data = new { error = "invalid_request" } }, statusCode: 400);
            state.Feedback.Enqueue(body);
            return Results.Json(new { success = true });
        });
    }

    private static Account Bearer(HttpRequest request, ServerState state)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") ? state.Find(header["Bearer ".Length..], "access")?.Account : null;
    }

    private static IResult Unauthorized() =>
        Results.Json(new { success = false, data = new { error = "invalid_token" } }, statusCode: 401);
}
