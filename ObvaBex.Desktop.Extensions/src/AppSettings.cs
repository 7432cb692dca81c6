namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// The "AppSettings" section of the configuration: the account, files, task and feedback URLs.
/// </summary>
public class AppSettings {
    public string ApiBasePath { get; set; }

    public string VersionUrl { get; set; }

    public string AccountUrl { get; set; }

    public string SendEmailUrl { get; set; }

    public string GeoIpUrl { get; set; }

    public string TaskApiBasePath { get; set; }

    public string FilesApiBasePath { get; set; }

    public string FeedbackUrl { get; set; }
}
