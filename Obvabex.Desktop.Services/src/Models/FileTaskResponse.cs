using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Obvabex.Desktop.Services.Models
{
    /// <summary>
    /// Json deserialization object of a REST api call response representing a task result
    /// </summary>
    public class FileTaskResponse
    {
        /// <summary>
        /// The task result is nested under "result". Result is null when that key is absent.
        /// </summary>
        [JsonProperty("result")]
        public FileTaskOutput Result { get; set; }
    }

    /// <summary>
    /// The result of a performed api task, i.e. conversion
    /// </summary>
    public class FileTaskOutput
    {
        /// <summary>
        /// Must parse as a GUID, or deserialization fails.
        /// </summary>
        [JsonProperty("task_id")]
        public Guid TaskId { get; set; }

        [JsonProperty("output_files")]
        public List<string> OutputFiles { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
