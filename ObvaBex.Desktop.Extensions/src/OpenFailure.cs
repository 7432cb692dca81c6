/*
 * Builds a short description of a failed file open with no paths in it. FileState names the
 * offline, reparse-point and cloud recall or pin flags set on the file. Summarize reduces an
 * exception chain to the innermost type and one message line, with paths masked. Describe joins
 * the two results with a pipe.
 */
using System.Text.RegularExpressions;

namespace ObvaBex.Desktop.Extensions;

public static class OpenFailure {
    // Cloud-files (OneDrive / iCloud) reparse-point flags that mean the bytes
    // are not local.
    private const int RecallOnOpen = 0x40000;
    private const int Pinned = 0x80000;
    private const int Unpinned = 0x100000;
    private const int RecallOnDataAccess = 0x400000;

    // Paths show up both quoted (`device '/Users/...'`) and bare in message text.
    private static readonly Regex QuotedPath = new(@"'.*[\\/].*'", RegexOptions.Singleline | RegexOptions.Compiled);
    /// <summary>
    /// Matches a drive prefix such as C:\ or a leading \\, then runs up to the next whitespace or
    /// quote.
    /// </summary>
    private static readonly Regex BarePath = new(@"(?:\b[A-Za-z]:[\\/]|\\\\)[^\s'""]*", RegexOptions.Compiled);

    // The failing observation in one token: `<state>|<ExceptionType>: <message>`.
    public static string Describe(string fileState, Exception exception)
        => fileState + "|" + Summarize(exception);

    /// <summary>
    /// Flags are listed in a fixed order and joined with commas. For example, ReparsePoint plus
    /// Pinned gives "ReparsePoint,Pinned", no flags give "Local", and any GetAttributes failure
    /// gives "Unknown".
    /// </summary>
    public static string FileState(string path) {
        int attributes;
        try {
            attributes = (int)File.GetAttributes(path);
        } catch (Exception) {
            return "Unknown";
        }

        var flags = new List<string>();
        if ((attributes & (int)FileAttributes.Offline) != 0)
            flags.Add(nameof(FileAttributes.Offline));
        if ((attributes & (int)FileAttributes.ReparsePoint) != 0)
            flags.Add(nameof(FileAttributes.ReparsePoint));
        if ((attributes & RecallOnOpen) != 0)
            flags.Add(nameof(RecallOnOpen));
        if ((attributes & RecallOnDataAccess) != 0)
            flags.Add(nameof(RecallOnDataAccess));
        if ((attributes & Pinned) != 0)
            flags.Add(nameof(Pinned));
        if ((attributes & Unpinned) != 0)
            flags.Add(nameof(Unpinned));

        return flags.Count > 0 ? string.Join(",", flags) : "Local";
    }

    public static string Summarize(Exception exception) {
        if (exception == null)
            return string.Empty;

        while (exception.InnerException != null)
            exception = exception.InnerException;

        var lines = (exception.Message ?? string.Empty)
            .Split('\n')
            .Select(line => line.Trim())
            .Where(line => line.Length > 0)
            .ToArray();

        // A line that starts with "Message:" is preferred over the first non-blank line. A blank
        // message gives empty text.
        var message = lines.FirstOrDefault(line => line.StartsWith("Message:", StringComparison.Ordinal))
            ?.Substring("Message:".Length).Trim()
            ?? lines.FirstOrDefault()
            ?? string.Empty;

        // The quoted pattern is greedy, so everything from the first quote to the last is masked
        // when a slash lies between them. For example, "find 'C:\a\b.txt'." becomes "find
        // '<path>'.".
        message = QuotedPath.Replace(message, "'<path>'");
        message = BarePath.Replace(message, "<path>");

        return exception.GetType().Name + ": " + message;
    }
}
