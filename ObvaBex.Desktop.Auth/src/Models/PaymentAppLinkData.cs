using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

/// <summary>
/// Sent base64-encoded in the payment link; Flow tells the website which payment page to show.
/// </summary>
public class PaymentAppLinkData
{
    [JsonProperty("flow")]
    public string Flow { get; set; } = "b2c_checkout";
}
