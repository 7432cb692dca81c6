namespace ObvaBex.Desktop.Extensions;

public static class Constants {
    public const string KeycloakHttpClientName = "Keycloak";

    public const string ProServiceHttpClientName = "ProService";

    /// <summary>
    /// The per-user local folder of the program, ending in a separator so file names can be
    /// appended directly. It is created on first use.
    /// </summary>
    public static string PathToLocalFolder { get; } =
        CreateFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));

    /// <summary>
    /// The per-user roaming folder of the program, ending in a separator. Callers create it before
    /// writing.
    /// </summary>
    public static string PathToRoamingFolder { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Obvabex") + Path.DirectorySeparatorChar;

    private static string CreateFolder(string parent) {
        var path = Path.Combine(parent, "Obvabex") + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(path);
        return path;
    }
}
