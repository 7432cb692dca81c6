/*
 * Exception that keeps a UserMessage apart from its base Message, so text shown to users can
 * differ from internal detail.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class UserMessageException : Exception {
    /// <summary>
    /// With this overload the base Message stays Exception's default text.
    /// </summary>
    public UserMessageException(string userMessage) {
        UserMessage = userMessage;
    }

    public UserMessageException(string userMessage, string internalMessage)
        : base(internalMessage) {
        UserMessage = userMessage;
    }

    /// <summary>
    /// This overload uses the user message as the base Message as well.
    /// </summary>
    public UserMessageException(string userMessage, Exception inner)
        : base(userMessage, inner) {
        UserMessage = userMessage;
    }

    public UserMessageException(string userMessage, string internalMessage, Exception inner)
        : base(internalMessage, inner) {
        UserMessage = userMessage;
    }

    public string UserMessage { get; }
}
