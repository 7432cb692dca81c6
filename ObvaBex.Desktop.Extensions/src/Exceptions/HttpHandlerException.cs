/*
 * Exception type that can be built with no arguments or with a message.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class HttpHandlerException : Exception {
    public HttpHandlerException() {
    }

    public HttpHandlerException(string message)
        : base(message) {
    }
}
