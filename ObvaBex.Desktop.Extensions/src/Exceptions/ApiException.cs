/*
 * Exception that holds an HTTP status code and reason phrase, with its message formatted as
 * "status: reason".
 */
using System.Net;

namespace ObvaBex.Desktop.Extensions.Exceptions;

public class ApiException : Exception {
    public ApiException(HttpStatusCode statusCode, string reasonPhrase) : base($"{statusCode}: {reasonPhrase}") {
        StatusCode = statusCode;
        ReasonPhrase = reasonPhrase;
    }

    public HttpStatusCode StatusCode { get; set; }
    public string ReasonPhrase { get; set; }
}
