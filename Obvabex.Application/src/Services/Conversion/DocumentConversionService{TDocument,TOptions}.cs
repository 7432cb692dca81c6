/*
 * Runs a subclass's conversion on a worker task and reports it through one ConversionResult task.
 * Convert starts a stopwatch, awaits ConversionStrategy, then calls ValidateResult, measures
 * output size and, for office documents, counts PDF pages. The cancellation callback, the worker
 * and its fault continuation share the same result, file info and stopwatch, and each completes
 * the result with TrySetResult, so the first to finish wins.
 */
using Obvabex.Application.Helpers;
using Obvabex.Application.Services.OfficeToPdfConversion;
using Obvabex.Translations;
using pdftron.PDF;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.Conversion
{
    public abstract class DocumentConversionService<TDocument, TOptions> where TDocument : ConvertedDocument
    {
        public Task<ConversionResult> Convert(TDocument convertedDocument, TOptions options, CancellationToken cancellationToken)
        {
            // This is the returned task; a later TrySetResult after the first completion is
            // ignored rather than throwing.
            var doAfterConversion = new TaskCompletionSource<ConversionResult>();
            var result = new ConversionResult { ConvertedDocument = convertedDocument };
            var stopwatch = new Stopwatch();
            var convertedFileInfo = new ConvertedFileInfo();
            stopwatch.Start();
            // If the token is already cancelled, the callback runs at once. It reads
            // convertedFileInfo through the closure, so it sees the strategy's output once that
            // assignment has happened.
            cancellationToken.Register(() => CancelConversion(doAfterConversion, ref result, stopwatch, convertedFileInfo));
            // Because the token is passed here, a task cancelled before it starts never runs and
            // ends cancelled, not faulted; only the callback then completes the result.
            Task.Run(async () =>
            {
                try
                {
                    convertedFileInfo = await ConversionStrategy(convertedDocument, options, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Strategy failures complete the result as failed with the message and elapsed
                    // time, skipping validation and size measurement.
                    stopwatch.Stop();
                    result.IsFailed = true;
                    result.ExceptionMessage = ex.Message;
                    result.ElapsedMilliseconds = (int)stopwatch.ElapsedMilliseconds;
                    doAfterConversion.TrySetResult(result);
                    return;
                }

                // When cancellation was requested, no sizes are measured and no success is
                // reported; the result completes as cancelled unless the callback already did.
                if (cancellationToken.IsCancellationRequested) { doAfterConversion.TrySetResult(result); return; }
                stopwatch.Stop();
                result.ElapsedMilliseconds = (int)stopwatch.ElapsedMilliseconds;
                // ValidateResult must run first because it sets ConvertedFilePath, which the file
                // name and single-file size below read; sizes are measured even when it marked the
                // result failed.
                ValidateResult(result, options, convertedFileInfo);
                result.ConvertedDocument.ConvertedFileName = Path.GetFileName(result.ConvertedDocument.ConvertedFilePath);

                // Sizes are summed over all files; for example, three files of 1, 2 and 3 bytes
                // give 6 bytes and text made of the formatted size, a dash and Files_More
                // formatted with 3; exactly one file uses Files_One.
                if (convertedFileInfo.FilePaths is not null)
                {
                    var totalSizeInBytes = 0L;
                    var filesCounter = 0;
                    foreach (var file in convertedFileInfo.FilePaths)
                    {
                        totalSizeInBytes += FileSizeHelper.GetFileSizeInBytes(file);
                        filesCounter++;
                    }

                    var totalSizeText = FileSizeHelper.GetFileSize(totalSizeInBytes);
                    var countText = string.Format(filesCounter == 1 ? Resource.Files_One : Resource.Files_More, filesCounter);
                    result.ConvertedDocument.ConvertedFileSize = totalSizeInBytes;
                    result.ConvertedDocument.ConvertedFileSizeText = $"{totalSizeText} - {countText}";
                }
                else
                {
                    result.ConvertedDocument.ConvertedFileSize = FileSizeHelper.GetFileSizeInBytes(result.ConvertedDocument.ConvertedFilePath);
                    result.ConvertedDocument.ConvertedFileSizeText = FileSizeHelper.GetFileSize(result.ConvertedDocument.ConvertedFilePath);
                }

                // Only office conversions get a page count, read by opening the output with
                // pdftron's PDFDoc and disposing it at block end.
                if (result.ConvertedDocument is ConvertedOffice convertedOffice)
                {
                    using var doc = new PDFDoc(convertedOffice.ConvertedFilePath);
                    convertedOffice.ConvertedPdfPageCount = doc.GetPageCount();
                }

                doAfterConversion.TrySetResult(result);
            }, cancellationToken).ContinueWith(task =>
            {
                // A throw after the strategy (a missing output file, say) fails the result instead
                // of leaving it never completed.
                if (!task.IsFaulted) return;
                result.IsFailed = true;
                // The ??= keeps a message an earlier path already set, otherwise using the
                // innermost exception's message.
                result.ExceptionMessage ??= task.Exception?.GetBaseException().Message;
                doAfterConversion.TrySetResult(result);
            });
            return doAfterConversion.Task;
        }

        /// <summary>
        /// Completes the result on cancellation only while the strategy has returned no path; the
        /// result then carries just the elapsed time.
        /// </summary>
        private void CancelConversion(TaskCompletionSource<ConversionResult> doAfterConversion, ref ConversionResult result, Stopwatch stopwatch, ConvertedFileInfo convertedFileInfo)
        {
            if (convertedFileInfo.FilePath != null || convertedFileInfo.FilePaths != null) return;

            stopwatch.Stop();
            result.ElapsedMilliseconds = (int)stopwatch.ElapsedMilliseconds;
            doAfterConversion.TrySetResult(result);
        }

        /// <summary>
        /// Exceptions thrown here are caught by Convert and become a failed result.
        /// </summary>
        protected abstract Task<ConvertedFileInfo> ConversionStrategy(TDocument convertedDocument, TOptions options,
            CancellationToken cancellation = default);

        /// <summary>
        /// Called after timing stops to set IsFailed; the steps that follow read the
        /// ConvertedFilePath it leaves.
        /// </summary>
        protected abstract void ValidateResult(ConversionResult result, TOptions options, ConvertedFileInfo convertedFileInfo);

        public virtual void CancelAllConversions()
        {
        }
    }
}
