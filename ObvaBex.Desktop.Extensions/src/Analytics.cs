namespace ObvaBex.Desktop.Extensions;

/// <summary>
/// The "Analytics" section of the configuration: the base URL of the tracking clients.
/// </summary>
public class Analytics {
    public string Url { get; set; }
}
