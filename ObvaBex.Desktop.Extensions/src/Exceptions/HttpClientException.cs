/*
 * Exception type that can be built only with a message string.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class HttpClientException : Exception {
    public HttpClientException(string message) : base(message) {
    }
}
