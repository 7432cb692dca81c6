/*
 * Notification calls for conversion, export, batch, folder, PDF-lock and error events, and every
 * method takes the sender first. Each Processing method takes a cancelAllConversions action, and
 * the batch ones add file counts, for example 10 files with 4 processed. Success methods take
 * either a ConversionResult or strings, and NotifyBatchSuccess also takes the batch's
 * SidePanelType.
 */
using Obvabex.Application.Models;
using Obvabex.Application.Services.Conversion;
using System;

namespace Obvabex.Application.Services
{
    public interface INotificationService
    {
        void NotifyConversionProcessing(object sender, Action cancelAllConversions);
        void NotifyBatchProcessing(object sender, Action cancelAllConversions, int filesCount, int filesProcessed);
        void NotifyConversionSuccess(object sender, ConversionResult conversionResult);
        void NotifyFolderSuccess(object sender, string folderName, string message);
        void NotifyProcessing(object sender, Action cancelAllConversions, string message);
        void NotifyExportProcessing(object sender, Action cancelAllConversions);
        void NotifyExportSuccess(object sender, ConversionResult conversionResult);
        void NotifyExportSuccess(object sender, string filename, string message);
        void NotifyError(object sender, string header, string message);
        void NotifyConversionEnded(object sender, ConversionResult conversionResult);
        void NotifyLockPDFSuccess(object sender, string message);
        void NotifyLockPDFSuccess(object sender, string message, string outputPath);
        void NotifyBatchSuccess(object sender, Helpers.SidePanelType sidePanel, int filesCount, int filesProcessedSuccessfully);
    }
}
