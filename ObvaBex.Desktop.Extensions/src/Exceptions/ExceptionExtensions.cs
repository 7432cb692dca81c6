/*
 * Builds a fixed analytics-post error message from a response's status code and reason phrase.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public static class ExceptionExtensions {
    public static string HttpRequestExceptionErrorMessage(this HttpResponseMessage response) {
        return $"Failed to post to Analytics httpResponseCode:{response.StatusCode} reason:{response.ReasonPhrase}";
    }
}
