/*
 * JSON envelope that maps a "success" flag and a typed "data" payload.
 */
using Newtonsoft.Json;

namespace ObvaBex.Desktop.Extensions.Models;

public class ApiResponse<T> {
    [JsonProperty("success")] public bool Success { get; set; }

    [JsonProperty("data")] public T Data { get; set; }
}
