/*
 * JSON response models: a generic "response" list of action results, and one result that carries a
 * variables map.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obvabex.Desktop.Services.Models
{
    public class LeanplumResponse<T> where T : LeanplumActionResponse
    {
        [JsonPropertyName("response")]
        public List<T> Response { get; set; }
    }

    /*
     * Based on https://docs-api.leanplum.com/docs/rest-api
     */
    public class LeanplumVars : LeanplumActionResponse
    {
        /// <summary>
        /// These are System.Text.Json attributes, honoured only when read with that serializer, not
        /// Newtonsoft.
        /// </summary>
        [JsonPropertyName("vars")]
        [JsonConverter(typeof(LeanplumActionResponse.DictionaryStringObjectJsonConverter))]
        public Dictionary<string, object> Vars { get; set; }
    }
}
