// Stands in for the Keycloak-style sign-in server (the AuthenticationV3 section of appsettings.json):
// account creation, the token endpoint with the grants the program sends, the browser sign-in pages
// for Google/Facebook (authorization code with PKCE) and Apple (id_token), and revoke.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

namespace Obvabex.Servers;

internal static class SignInEndpoints
{
    private const string Realm = "/realms/obvabex";

    public static void Map(WebApplication app)
    {
        app.MapPost(Realm + "/users/register", async (HttpRequest request, ServerState state) =>
        {
            var form = await request.ReadFormAsync();
            string username = form["username"], password = form["password"];
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(form["client_id"]))
                return Error(400, "invalid_request", "username and client_id are required");
            if ((password ?? "").Length < 8)
                return Error(400, "password_too_short", "Invalid password: minimum length 8.");
            var account = new Account { Username = username, Password = password };
            if (!state.Accounts.TryAdd(username, account))
                return Error(409, "already_exists", "User exists with same username");
            return Tokens(state, account);
        });

        app.MapPost(Realm + "/protocol/openid-connect/token", async (HttpRequest request, ServerState state) =>
        {
            var form = await request.ReadFormAsync();
            Account account;
            switch ((string)form["grant_type"])
            {
                case "password":
                    // The legacy cookie exchange sends no credentials and ends here too.
                    if (!state.Accounts.TryGetValue(form["username"].ToString(), out account) || account.Password != form["password"])
                        return Error(401, "invalid_grant", "Invalid user credentials");
                    if (!account.TwoFactor)
                        return Tokens(state, account);
                    // The code "sent by email" is read back by a test through /test/otp/{username}.
                    account.Otp = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                    var mfaToken = ServerState.NewToken();
                    state.Grants[mfaToken] = new Grant("mfa", account);
                    return Results.Json(new { error = "second_factor_email", error_description = "A code was sent by email", mfa_token = mfaToken }, statusCode: 401);
                case "uri:smallcloak:mfa-otp":
                    account = state.Find(form["mfa_token"], "mfa")?.Account;
                    if (account == null)
                        return Error(400, "invalid_token", "Token is not active");
                    if (account.Otp == null || account.Otp != form["otp"])
                        return Error(400, "invalid_grant", "Code not valid");
                    account.Otp = null;
                    state.Grants.TryRemove(form["mfa_token"], out _);
                    return Tokens(state, account);
                case "refresh_token":
                    var refreshed = state.Find(form["refresh_token"], "refresh");
                    if (refreshed == null)
                        return Error(400, "invalid_grant", "Token is not active");
                    state.Grants.TryRemove(form["refresh_token"], out _);
                    return Tokens(state, refreshed.Account, refreshed.Session);
                case "authorization_code":
                    // OAuth 2.0 requires the token request to repeat a redirect_uri that was sent
                    // to the authorization page, and a public client to send its client_id. This
                    // case checks neither, and it accepts a code issued without a code_challenge
                    // without any verifier.
                    if (!state.Grants.TryRemove(form["code"].ToString(), out var grant) || grant.Kind != "code"
                        || grant.Challenge != null && grant.Challenge != WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.UTF8.GetBytes(form["code_verifier"].ToString()))))
                        return Error(400, "invalid_grant", "Code not valid");
                    return Tokens(state, grant.Account);
                // RFC 8693 makes subject_token_type a required parameter. This stub ignores it and
                // accepts only a subject_token that it issued itself as an Apple id_token.
                case "urn:ietf:params:oauth:grant-type:token-exchange":
                    account = form["subject_issuer"] == "apple" ? state.Find(form["subject_token"], "id_token")?.Account : null;
                    if (account == null)
                        return Error(400, "invalid_token", "Invalid subject token");
                    state.Grants.TryRemove(form["subject_token"], out _);
                    return Tokens(state, account);
                default:
                    return Error(400, "unsupported_grant_type", "Unsupported grant_type");
            }
        });

        app.MapPost(Realm + "/protocol/openid-connect/revoke", async (HttpRequest request, ServerState state) =>
        {
            var form = await request.ReadFormAsync();
            // Revoking a refresh token ends its sign-in: its access tokens are refused from then on.
            if (state.Grants.TryGetValue(form["token"].ToString(), out var revoked) && revoked.Session != null)
                foreach (var pair in state.Grants.Where(pair => pair.Value.Session == revoked.Session))
                    state.Grants.TryRemove(pair.Key, out _);
            return Results.Ok();
        });

        // The browser page of an external provider: it signs in "login_hint" (or {provider}-user@example.com,
        // created on first use) and sends the browser back to redirect_uri with a code.
        app.MapGet(Realm + "/protocol/openid-connect/auth", (HttpRequest request, ServerState state) =>
        {
            var code = ServerState.NewToken();
            state.Grants[code] = new Grant("code", External(state, request, request.Query["kc_idp_hint"]), request.Query["code_challenge"]);
            // Any redirect_uri is accepted here, whereas an OAuth 2.0 server compares it with the
            // addresses registered for the client.
            return Results.Redirect(QueryHelpers.AddQueryString(request.Query["redirect_uri"], new Dictionary<string, string>
            {
                ["code"] = code,
                ["state"] = request.Query["state"]
            }));
        });

        // Apple's sign-in page: the id_token goes back in the query, where the program reads it.
        app.MapGet("/apple/auth/authorize", (HttpRequest request, ServerState state) =>
        {
            var idToken = ServerState.NewToken();
            state.Grants[idToken] = new Grant("id_token", External(state, request, "apple"));
            return Results.Redirect(QueryHelpers.AddQueryString(request.Query["redirect_uri"], new Dictionary<string, string>
            {
                ["id_token"] = idToken,
                ["state"] = request.Query["state"]
            }));
        });
    }

    private static Account External(ServerState state, HttpRequest request, string provider)
    {
        var username = request.Query["login_hint"].FirstOrDefault() ?? $"{provider}-user@example.com";
        return state.Accounts.GetOrAdd(username, name => new Account { Username = name, EmailVerified = true });
    }

    private static IResult Tokens(ServerState state, Account account, object session = null)
    {
        string access = ServerState.NewToken(), refresh = ServerState.NewToken();
        session ??= new object();
        state.Grants[access] = new Grant("access", account, Session: session, ExpiresUtc: DateTime.UtcNow.AddSeconds(300));
        state.Grants[refresh] = new Grant("refresh", account, Session: session, ExpiresUtc: DateTime.UtcNow.AddSeconds(1800));
        return Results.Json(new
        {
            access_token = access,
            expires_in = 300,
            refresh_expires_in = 1800,
            refresh_token = refresh,
            token_type = "Bearer",
            scope = "openid email profile"
        });
    }

    internal static IResult Error(int status, string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: status);
}
