/*
 * Converts Word, PowerPoint and Excel files to PDF through converter classes picked by the file
 * extension. Each conversion runs on its own single-threaded-apartment thread, and its outcome
 * comes back as a task. The caller gets the PDF path on success, or null.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Desktop.Services.Office;
using File = System.IO.File;

namespace Obvabex.Desktop.Services
{
    public class OfficeToPdfConverter : IOfficeToPdfConverter
    {
        private readonly ILogger<OfficeToPdfConverter> _logger;

        public OfficeToPdfConverter(ILogger<OfficeToPdfConverter> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Returns null for unsupported extensions and for failed conversions.
        /// </summary>
        public async Task<string> ConvertFromOffice(string filePath, string savePath)
        {
            string convertedDocumentPath = null;
            // The PDF goes next to savePath with a .pdf extension, so "C:\out\a.docx" becomes
            // "C:\out\a.pdf".
            var newDocumentPath = Path.ChangeExtension(savePath, ".pdf");
            bool status;
            // Lower-casing lets ".DOCX" match too.
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".doc":
                case ".docx":
                    status = await RunSTAThread(() => WordToPdfConverter.Convert(filePath, newDocumentPath));
                    break;
                case ".ppt":
                case ".pptx":
                    status = await RunSTAThread(() => PowerPointToPdfConverter.Convert(filePath, newDocumentPath));
                    break;
                case ".xls":
                case ".xlsx":
                    status = await RunSTAThread(() => ExcelToPdfConverter.Convert(filePath, newDocumentPath));
                    break;
                default:
                    status = false;
                    break;
            }
            if (status)
            {
                convertedDocumentPath = newDocumentPath;
            }
            return convertedDocumentPath;
        }

        /// <summary>
        /// Starts a new STA thread for each call. An exception is logged and reported as false, so
        /// the returned task never faults.
        /// </summary>
        private Task<bool> RunSTAThread(Func<bool> action)
        {
            var tsc = new TaskCompletionSource<bool>();
            var thread = new Thread(() =>
            {
                try
                {
                    tsc.TrySetResult(action());
                }
                catch (Exception e)
                {
                    _logger.LogError("Failed to convert office to pdf: " + e.Message);

                    tsc.TrySetResult(false);
                }
            }) { Name = "STA ConversionWorker" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tsc.Task;
        }
    }
}
