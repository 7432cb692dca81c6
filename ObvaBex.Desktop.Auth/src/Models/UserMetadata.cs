/*
 * The user's first and last name, read from snake_case JSON fields.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Auth.Models;

public class UserMetadata
{
    [JsonProperty("first_name")]
    public string FirstName { get; set; }

    [JsonProperty("last_name")]
    public string LastName { get; set; }
}
