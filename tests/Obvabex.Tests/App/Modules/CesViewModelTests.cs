/*
 * Drives CesViewModel without WPF. The first test builds a real FeedbackService from the shared
 * server configuration, rates 4, adds a comment and awaits SendAsync. It then checks three things:
 * the tracked event, the JSON bodies the server received and the close callback. The second test
 * checks that constructing the view model alone moves Settings.Default.CesLastAsked into the
 * current ask window. RecordingTracking and AnonymousSession are small in-memory implementations
 * that record events or return fixed values.
 */
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.Surveys;
using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using Xunit;

namespace Obvabex.Tests.App.Modules;

/// <summary>
/// The CES survey after a tool: the rating is tracked, then rating and comment go to the feedback
/// URL (the stand-in server) and the panel closes.
/// </summary>
[Collection("Servers")]
public class CesViewModelTests {
    /// <summary>
    /// Shared through the "Servers" collection, so every class in that collection talks to the same
    /// server and configuration.
    /// </summary>
    private readonly ServerFixture _server;

    public CesViewModelTests(ServerFixture server) => _server = server;

    [Fact]
    public async Task RatingAndComment_AreTrackedAndSent_ThenThePanelCloses() {
        var tracking = new RecordingTracking();
        // The AppSettings bound here are how FeedbackService reaches the server that
        // GetFeedbackAsync later reads back.
        var settings = _server.Configuration.GetSection(nameof(AppSettings)).Get<AppSettings>();
        var feedback = new FeedbackService(new AnonymousSession(), Options.Create(settings), NullLogger<FeedbackService>.Instance);
        var closed = false;
        // SidePanelType.Compress is what later appears as "compress" in both the event and the
        // body; the lambda records that the panel asked to close.
        var ces = new CesViewModel(SidePanelType.Compress, () => closed = true, feedback, new AnonymousSession(), tracking, null);

        // Rating with 4 moves the view model to the comment step before anything is sent.
        ces.RateCommand.Execute(4);
        Assert.Equal(CesStep.Comment, ces.Step);
        ces.Comment = "quick and easy";
        // Awaited so that the tracking, the post and the close have all happened before the
        // asserts run.
        await ces.SendAsync();

        // Single with a predicate fails if ces_sent was tracked zero times or more than once;
        // other events may also be present.
        var sent = Assert.Single(tracking.Events, e => e.@event == "desktop.metrics.ces_sent");
        Assert.Equal("compress", sent.custom_string1);
        Assert.Equal(4, sent.custom_int1);
        // Contains rather than Single, because other tests sharing the server may also have posted
        // feedback.
        var bodies = (await _server.GetFeedbackAsync()).Select(b => JsonNode.Parse(b)!).ToList();
        Assert.Contains(bodies, b => (string)b["type"] == "rating" && (string)b["tool"] == "compress" && (int)b["rating"] == 4 && (string)b["comment"] == "quick and easy");
        Assert.True(closed);
    }

    [Fact]
    public void AfterOneAsk_ASecondToolDoesNotAskTheSameDay() {
        var settings = Settings.Default;
        // MinValue makes the last ask look far in the past, so the assert can only pass if the
        // constructor rewrites it on the process-wide settings.
        settings.CesLastAsked = DateTime.MinValue;

        // Only the constructor runs, with a null feedback service, so construction by itself must
        // stamp CesLastAsked.
        new CesViewModel(SidePanelType.BatchMerge, () => { }, null, new AnonymousSession(), new RecordingTracking(), null);

        // GenericToolViewModelBase.CloseToolOrAskCes, which needs WPF, asks again only this many days after.
        Assert.True(settings.CesLastAsked.DaysElapsedUntilToday() < settings.CesDayLimit);
    }

    private sealed class RecordingTracking : ITrackingService {
        public List<AnalyticsEvent> Events { get; } = [];
        /// <summary>
        /// Both tracking paths append to the same list; the async one completes synchronously.
        /// </summary>
        public Task TrackAsync(AnalyticsEvent analyticsEvent) { Events.Add(analyticsEvent); return Task.CompletedTask; }
        public void Track(AnalyticsEvent analyticsEvent) => Events.Add(analyticsEvent);
    }

    private sealed class AnonymousSession : ISessionService {
        public void RaiseAuthenticationStatusChanged() { }
        public bool IsAuthenticated => false;
        public bool IsProUser => false;
        public bool IsAnonymous => true;
        public string UserId => "anonymous-test";
        public string Name => null;
        public string Email => null;
        public string ProfileLetter => null;
        public bool EmailVerified => false;
        public Task UpdateAuthenticationStateAsync(bool checkNetwork = false) => Task.CompletedTask;
    }
}
