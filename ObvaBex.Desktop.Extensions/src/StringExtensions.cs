/*
 * XORs strings character by character against a key, offers overloads that use fixed strings, and
 * checks a path's suffix against several extensions without regard to case.
 */
using System.Text;

namespace ObvaBex.Desktop.Extensions;

public static class StringExtensions {
    /// <summary>
    /// The key is padded with spaces to the input's length, so key "ab" with input "abc" gives the
    /// chars 0, 0 and 'c'^' ' = 'C'. The output always has the input's length.
    /// </summary>
    public static string Xor(this string key, string input) {
        var builder = new StringBuilder();
        if (key.Length < input.Length)
            key += new string(' ', input.Length - key.Length);
        for (var i = 0; i < input.Length; i++)
            builder.Append((char)(input[i] ^ key[i % key.Length]));

        return builder.ToString();
    }

    /// <summary>
    /// The receiver acts as the key and the fixed string as the input, so the result has the fixed
    /// string's length. Receivers of length 128 or 150 select the first string.
    /// </summary>
    public static string Xor(this string key) {
        if (new[] { 128, 150 }.Contains(key.Length))
            // Encrypted api url
            return Xor(key, "<API_URL_XOR_KEY>");

        // Encrypted auth0 client ID and domain
        return Xor(key,
            "<AUTH0_CLIENT_XOR_KEY>");
    }

    public static string XorDate(this string date) {
        // Encrypted build date
        return Xor(date, "<BUILD_DATE_XOR_KEY>");
    }

    /// <summary>
    /// Returns true at the first extension the path ends with. An empty sequence gives false.
    /// </summary>
    public static bool EndsWith(this string path, IEnumerable<string> extensions) {
        foreach (var extension in extensions)
            if (path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                return true;

        return false;
    }
}
