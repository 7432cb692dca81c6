/*
 * Exception type that needs a message, passed straight to Exception.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class NetworkErrorException : Exception {
    public NetworkErrorException(string message) : base(message) {
    }
}
