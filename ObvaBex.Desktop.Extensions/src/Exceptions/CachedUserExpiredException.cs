/*
 * Declares an exception type that adds no members to Exception.
 */
namespace ObvaBex.Desktop.Extensions.Exceptions;

public class CachedUserExpiredException : Exception {
}
