/*
 * Exception type whose message is optional; without one, Exception's default message applies.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class ExchangeOldTokenException : Exception {
    public ExchangeOldTokenException(string message) : base(message) {
    }

    public ExchangeOldTokenException() {
    }
}
