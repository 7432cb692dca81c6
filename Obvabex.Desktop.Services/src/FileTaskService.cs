/*
 * Converts a local Office file to PDF through a remote service: RunTaskAsync uploads the file,
 * submits a task, polls for its result, then downloads the output next to the requested path.
 * UploadFileAsync first asks GetUploadUrlAsync for an upload URL and a file token, then sends the
 * file there. The token names the input in the submitted task, and FindToken picks which of the
 * task's output tokens to download. Every failure is logged and returned as false or null rather
 * than thrown. Progress is reported through one callback tagged with the current FileTaskStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Models;
using Obvabex.Desktop.Services.Models;

namespace Obvabex.Desktop.Services
{
    public class FileTaskService : IFileTaskService
    {
        /// <summary>
        /// The settings are read once, from CurrentValue at construction, so later changes to the
        /// options do not reach this instance.
        /// </summary>
        private readonly AppSettings _settings;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<FileTaskService> _logger;

        public FileTaskService(IOptionsMonitor<AppSettings> options, IHttpClientFactory httpClientFactory, ILogger<FileTaskService> logger)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _settings = options.CurrentValue;
        }

        /// <summary>
        /// The cancellation token is only checked while polling and downloading; the upload and the
        /// task submission run to the end. Returns true only once the output file has been fully
        /// written.
        /// </summary>
        public async Task<bool> RunTaskAsync(FileTask task, Action<FileTaskStatus, double> progress, CancellationToken cancellationToken)
        {
            // Upload progress is forwarded to the caller's callback, tagged as Uploading.
            var fileToken = await UploadFileAsync(task.Path, new Progress<double>(value => progress(FileTaskStatus.Uploading, value)));
            if (fileToken == null)
            {
                return false;
            }
            progress(FileTaskStatus.Processing, 0);

            // A fresh GUID is the task id used both to submit the task and to poll for it.
            var id = Guid.NewGuid().ToString();
            _logger.LogDebug($"Submitting new task {id} for {fileToken}...");
            // An undefined tool value has no matching arm, so the switch expression throws.
            var taskType = task.Tool switch
            {
                FileTaskTool.WordToPdf => "word-to-pdf",
                FileTaskTool.ExcelToPdf => "excel-to-pdf",
                FileTaskTool.PowerPointToPdf => "ppt-to-pdf",
            };

            var body = new
            {
                type = taskType,
                id,
                inputs = new[]
                {
                    fileToken
                }
            };

            var serializedBody = JsonConvert.SerializeObject(body);

            using (var httpClient = _httpClientFactory.CreateClient(Constants.ProServiceHttpClientName))
            {
                // The task is submitted as JSON holding its type, the id and the single uploaded
                // token.
                var response = await httpClient.PostAsync($"{_settings.TaskApiBasePath}/v1/tasks/external", new StringContent(serializedBody));

                var responseContent = await response.Content.ReadAsStringAsync();
                var completed = false;
                // Only a gateway timeout causes a retry after 500 ms; any other status ends
                // polling, and that response is parsed below. Cancellation stops the loop before
                // the next request.
                while (!cancellationToken.IsCancellationRequested)
                {
                    response = await httpClient.GetAsync($"{_settings.TaskApiBasePath}/v1/tasks/{id}");
                    if (response.StatusCode == HttpStatusCode.GatewayTimeout)
                    {
                        _logger.LogDebug($"Getting task {id} timed out, retrying...");
                        await Task.Delay(500);
                        continue;
                    }
                    completed = true;
                    break;
                }
                // Reached when cancellation was requested before a non-timeout answer arrived.
                if (!completed)
                {
                    return false;
                }
                responseContent = await response.Content.ReadAsStringAsync();
            
                var apiResponse = JsonConvert.DeserializeObject<ApiResponse<FileTaskResponse>>(responseContent);
                // A null response, or one without its data or result, counts as not succeeded.
                if (apiResponse?.Success != true)
                {
                    _logger.LogError($"Getting task {id} completed, but not succeeded");
                    return false;
                }
                if (apiResponse.Data?.Result?.Success != true)
                {
                    _logger.LogError($"Getting task {id} completed, but not succeeded");
                    return false;
                }
                // For example, outputs ["a.pdf"] give a.pdf, while ["a.pdf", "b.zip"] give b.zip.
                var outputFileToken = FindToken(apiResponse.Data.Result.OutputFiles);
                if (outputFileToken == null)
                {
                    _logger.LogError(
                        $"Getting task {id} completed, can't find the right output token: {string.Join(", ", apiResponse.Data.Result.OutputFiles)}");
                    return false;
                }

                _logger.LogDebug($"Getting task {id} completed, downloading {outputFileToken}");

                // The output keeps the server's extension: token "x.zip" with OutputPath
                // "C:\out\report.pdf" writes "C:\out\report.zip".
                var extension = Path.GetExtension(outputFileToken);
                var outputPath = Path.ChangeExtension(task.OutputPath, extension);
                // Set only after File.Create succeeds, so the catch block deletes a file that this
                // call created, and never one it failed to open.
                var created = false;
                try
                {
                    using (var stream = File.Create(outputPath))
                    {
                        created = true;
                        await httpClient.DownloadAsync($"{_settings.FilesApiBasePath}/v1/r2/files/{outputFileToken}", stream, new Progress<double>(value => progress(FileTaskStatus.Downloading, value)), cancellationToken);
                    }
                    progress(FileTaskStatus.Done, 0);
                    return true;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Downloading failed for {outputFileToken}");
                    // A failed or cancelled download leaves no truncated output behind.
                    if (created)
                        File.Delete(outputPath);
                    return false;
                }
            }
        }

        /// <summary>
        /// With one token that token is returned. With several, the first ending in "zip" is
        /// returned, compared case-sensitively, or null if none matches. An empty list also yields
        /// null.
        /// </summary>
        private static string FindToken(IList<string> tokens)
        {
            // If there's only one token then use that
            if (tokens.Count == 1)
            {
                return tokens[0];
            }

            // If there's more, we need to use the archive if there's a ZIP in there
            return tokens.FirstOrDefault(x => x.EndsWith("zip"));
        }

        /// <summary>
        /// Returns the server-side input token on success, or null after logging when the URL
        /// request, the file read or the upload fails.
        /// </summary>
        private async Task<string> UploadFileAsync(string path, IProgress<double> progress)
        {
            var extension = Path.GetExtension(path);
            UploadUrlData uploadUrl = null;
            try
            {
                uploadUrl = await GetUploadUrlAsync(extension);
                if (uploadUrl == null)
                {
                    return null;
                }
                
                _logger.LogDebug("Starting upload for " + uploadUrl.InputToken + "...");
                
                // The file is streamed from disk, and ProgressableStreamContent reports progress
                // as it is sent.
                using (var stream = File.OpenRead(path))
                {
                    using (var httpClient = _httpClientFactory.CreateClient(Constants.ProServiceHttpClientName))
                    {
                        var response = await httpClient.PutAsync(uploadUrl.Url, new ProgressableStreamContent(stream, progress));
                        await response.Content.ReadAsStringAsync(); // Needed, because we disabled keep-alive

                        if (!response.IsSuccessStatusCode)
                        {
                            _logger.LogError($"Upload failed for {uploadUrl.InputToken} with error code {response.StatusCode}");
                            return null;
                        }
                        _logger.LogDebug($"Upload completed for {uploadUrl.InputToken}...");

                        return uploadUrl.InputToken;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Upload failed for {uploadUrl?.InputToken} with exception");
                return null;
            }
        }

        /// <summary>
        /// The token is a new GUID plus the file's extension, such as "&lt;guid&gt;.docx". It names
        /// the upload in the URL request and is returned with the URL. Returns null on a
        /// non-success status or when the body has no Url.
        /// </summary>
        private async Task<UploadUrlData> GetUploadUrlAsync(string extension)
        {
            var inputToken = Guid.NewGuid().ToString();
            _logger.LogDebug($"Requesting new upload url for {inputToken}{extension}...");
            using (var httpClient = _httpClientFactory.CreateClient(Constants.ProServiceHttpClientName))
            {
                var response = await httpClient.GetAsync(_settings.FilesApiBasePath + "/v1/r2/upload-url/" + inputToken + extension);
                var content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<UploadUrlResponse>(content)?.Url;
                    if (result != null)
                    {
                        _logger.LogDebug("GetUploadUrlAsync succeded for " + inputToken + extension);
                        return new UploadUrlData(result, inputToken + extension);
                    }
                    _logger.LogError($"GetUploadUrlAsync succeded, but response is not valid: " + content);
                }
                else
                {
                    _logger.LogError($"GetUploadUrlAsync failed: " + content);
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The conversions the remote task API is asked to perform; each maps to one task type string
    /// in RunTaskAsync.
    /// </summary>
    public enum FileTaskTool
    {
        WordToPdf,
        ExcelToPdf,
        PowerPointToPdf
    }

    public interface IFileTaskService
    {
        Task<bool> RunTaskAsync(FileTask task, Action<FileTaskStatus, double> progress, CancellationToken cancellationToken);
    }
}
