/*
 * Posts JSON messages to the configured FeedbackUrl. Each public method builds an anonymous object
 * with a type field of feedback or rating plus the session's user id. Both go through PostAsync,
 * which logs and throws on a non-success status.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;

namespace Obvabex.Application.Services;

/// <summary>
/// Sends the user's feedback and the comment of a CES rating to the feedback URL of AppSettings.
/// </summary>
public class FeedbackService : IFeedbackService
{
    /// <summary>
    /// Shared across all instances, so every request reuses one client and its connections.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    private readonly ISessionService _sessionService;
    private readonly AppSettings _settings;
    private readonly ILogger<FeedbackService> _logger;

    public FeedbackService(ISessionService sessionService, IOptions<AppSettings> options, ILogger<FeedbackService> logger)
    {
        _sessionService = sessionService;
        _settings = options.Value;
        _logger = logger;
    }

    public Task SendFeedBackAsync(string email, string text)
    {
        // UserId is read when the call is made, not when the service is built.
        return PostAsync(new { type = "feedback", email, text, userId = _sessionService.UserId });
    }

    public Task SendRatingCommentAsync(string tool, int rating, string comment)
    {
        return PostAsync(new { type = "rating", tool, rating, comment, userId = _sessionService.UserId });
    }

    /// <summary>
    /// Throws ApiException when the server does not answer with success.
    /// </summary>
    private async Task PostAsync(object body)
    {
        // JsonContent.Create writes the anonymous object's members as JSON properties; network
        // failures throw from PostAsync here and are not logged.
        var response = await HttpClient.PostAsync(_settings.FeedbackUrl, JsonContent.Create(body));
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogError("Sending feedback failed: {StatusCode} {ReasonPhrase}", (int)response.StatusCode, response.ReasonPhrase);
            throw new ApiException(response.StatusCode, response.ReasonPhrase);
        }
    }
}
