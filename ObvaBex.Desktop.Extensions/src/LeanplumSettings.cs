namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// The "Leanplum" section of the configuration.
/// </summary>
public class LeanplumSettings {
    public string ApiBaseUrl { get; set; }

    public string AppId { get; set; }

    public string ClientKey { get; set; }
}
