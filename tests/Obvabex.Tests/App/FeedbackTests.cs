using System.Net;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using ObvaBex.Desktop.Extensions.Exceptions;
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
    public async Task FeedbackAndRatingComment_ReachTheFeedbackUrl() {
        using var provider = AppServices.Create(_servers.Configuration);
        var feedback = provider.GetRequiredService<IFeedbackService>();
        var text = "feedback " + Guid.NewGuid();

        await feedback.SendFeedBackAsync("me@example.com", text);
        await feedback.SendRatingCommentAsync("compress", 4, text);

        var received = (await _servers.GetFeedbackAsync()).Select(b => JsonNode.Parse(b)).Where(b => (string)b["text"] == text || (string)b["comment"] == text).ToList();
        Assert.Equal(2, received.Count);
        Assert.Equal("me@example.com", (string)received[0]["email"]);
        Assert.Equal("compress", (string)received[1]["tool"]);
        Assert.Equal(4, (int)received[1]["rating"]);
    }

    [Fact]
    public async Task RefusedFeedback_RaisesApiException() {
        using var provider = AppServices.Create(_servers.Configuration);

        var ex = await Assert.ThrowsAsync<ApiException>(() => provider.GetRequiredService<IFeedbackService>().SendFeedBackAsync("me@example.com", ""));

        Assert.Equal(HttpStatusCode.BadRequest, ex.StatusCode);
    }
}
