/*
 * A read-only upload URL and input token pair, plus a Newtonsoft model reading only a response's
 * "url" field.
 */
using Newtonsoft.Json;

namespace Obvabex.Desktop.Services.Models
{
    internal class UploadUrlData
    {
        public UploadUrlData(string url, string inputToken)
        {
            Url = url;
            InputToken = inputToken;
        }

        public string Url { get; }

        public string InputToken { get; }
    }

    internal class UploadUrlResponse
    {
        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
