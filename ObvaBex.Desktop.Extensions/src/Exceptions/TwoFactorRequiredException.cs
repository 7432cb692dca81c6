/*
 * Exception that carries the email and token given at construction, as read-only properties beside
 * its message.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class TwoFactorRequiredException : Exception {
    public TwoFactorRequiredException(string message, string email, string token) : base(message) {
        Email = email;
        Token = token;
    }

    public string Email { get; }
    public string Token { get; }
}
