using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Obvabex.Application.Services;
using Xunit;

namespace Obvabex.Tests.App;

[Collection("Servers")]
public class FeedbackTests {
    private readonly ServerFixture _servers;

    public FeedbackTests(ServerFixture servers) {
        _servers = servers;
    }

    [Fact]
    public async Task Feedback_ReachesTheFeedbackUrl() {
        using var provider = AppServices.Create(_servers.Configuration);
        var feedback = provider.GetRequiredService<IFeedbackService>();
        // The random Guid makes the text unique. Other tests share the same servers through the
        // "Servers" collection, so this lets the filter below pick out exactly this test's
        // feedback.
        var text = "feedback " + Guid.NewGuid();

        await feedback.SendFeedBackAsync("me@example.com", text);

        // Assert.Single with a predicate fails if this text arrived zero times or more than once.
        var received = Assert.Single((await _servers.GetFeedbackAsync()).Select(b => JsonNode.Parse(b)), b => (string)b["text"] == text);
        Assert.Equal("me@example.com", (string)received["email"]);
    }
}
