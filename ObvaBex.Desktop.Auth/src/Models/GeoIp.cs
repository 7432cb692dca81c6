/*
 * Country and city read from a JSON body's country and city fields.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

public class GeoIp
{
    [JsonProperty("country")]
    public string Country { get; set; }

    [JsonProperty("city")]
    public string City { get; set; }
}
