// Stands in for the data the outside servers keep: sign-in accounts and their tokens, the account
// service's user records, stored analytics events, uploaded files, conversion tasks and feedback.
// All of it lives in memory; the configured values (country, version, Leanplum vars) come from
// the "Servers" settings section and can be changed by a test through /test/config.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Obvabex.Servers;

public sealed class ServerState
{
    public ServerState(IConfiguration settings)
    {
        Country = settings["Country"] ?? "DE";
        City = settings["City"] ?? "Berlin";
        Version = settings["Version"] ?? "1.0.0";
        GatewayTimeouts = int.TryParse(settings["GatewayTimeouts"], out var timeouts) ? timeouts : 0;
        foreach (var pair in settings.GetSection("LeanplumVars").GetChildren())
            LeanplumVars[pair.Key] = pair.Value;
    }

    public string Country { get; set; }
    public string City { get; set; }
    public string Version { get; set; }
    /// <summary>How many 504 answers a new file task gives before it reports its result.</summary>
    public int GatewayTimeouts { get; set; }
    public JsonObject LeanplumVars { get; set; } = new();

    public ConcurrentDictionary<string, Account> Accounts { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Access tokens, refresh tokens, authorization codes, id tokens and mfa tokens.</summary>
    public ConcurrentDictionary<string, Grant> Grants { get; } = new();
    public ConcurrentQueue<JsonNode> Events { get; } = new();
    public ConcurrentQueue<string> Feedback { get; } = new();
    public ConcurrentDictionary<string, byte[]> Files { get; } = new();
    public ConcurrentDictionary<string, FileTaskState> Tasks { get; } = new();

    public static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

    public Grant Find(string token, string kind) =>
        token != null && Grants.TryGetValue(token, out var grant) && grant.Kind == kind
            && (grant.ExpiresUtc == default || grant.ExpiresUtc > DateTime.UtcNow) ? grant : null;
}

public sealed class Account
{
    public string Id { get; } = Guid.NewGuid().ToString();
    public string Username { get; init; }
    public string Password { get; init; }
    public bool TwoFactor { get; set; }
    public bool EmailVerified { get; set; }
    public JsonObject UserMetadata { get; set; } = new();
    /// <summary>Empty: no subscription. Only a test's call to /test/users sets another value.</summary>
    public JsonObject AppMetadata { get; set; } = new();
    public string Otp { get; set; }
    public DateTime LastEmailSentUtc { get; set; }
}

/// <summary>
/// A token or code handed out; Challenge is the PKCE code challenge of a code. The tokens of one
/// sign-in share a Session, which revoke ends.
/// </summary>
public sealed record Grant(string Kind, Account Account, string Challenge = null, object Session = null, DateTime ExpiresUtc = default);

public sealed class FileTaskState
{
    public string Id { get; init; }
    public int TimeoutsLeft { get; set; }
    public List<string> OutputFiles { get; } = new();
    public bool Success { get; set; }
}
