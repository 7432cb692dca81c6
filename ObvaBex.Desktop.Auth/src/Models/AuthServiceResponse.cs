using System;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// Result of an account call: the data, or why there is none (logged out, message, exception).
/// </summary>
public class AuthServiceResponse<T>
{
    public AuthServiceResponse(T data) : this(data, false) { }

    public AuthServiceResponse(T data, bool loggedOut, string message = null, Exception exception = null)
    {
        Data = data;
        LoggedOut = loggedOut;
        Message = message;
        Exception = exception;
    }

    public T Data { get; }

    public bool LoggedOut { get; }

    public string Message { get; }

    public Exception Exception { get; }

    public bool Success => Data != null && !LoggedOut;
}
