/*
 * Builds and shows toast notifications for conversion, export, PDF locking and batch operations,
 * each as a ToastModel whose ToastTypeEnum flags are combined to pick its layout and then shown on
 * the sender. Progress toasts pass the caller's cancel callback straight through as the toast
 * action, while success toasts attach a lambda that opens the output location, either through the
 * document storage service or by starting explorer.exe. NotifyConversionEnded routes a finished
 * ConversionResult to the error or the success toast. The only shared state is the storage
 * service, and it is used solely inside those lambdas.
 */
using Obvabex.Application.Helpers;
using Obvabex.Application.Models;
using Obvabex.Application.Services.Conversion;
using Obvabex.Translations;
using System.Diagnostics;

namespace Obvabex.Application.Services;

public class NotificationService : INotificationService
{
    /// <summary>
    /// Read only inside toast action lambdas, so the storage service is called when the user clicks
    /// the action, not when the toast is built.
    /// </summary>
    private readonly IDocumentStorageService _documentStorageService;

    public NotificationService(IDocumentStorageService documentStorageService)
    {
        _documentStorageService = documentStorageService;
    }

    /// <summary>
    /// The progress bar here is indeterminate, and the Cancel action triggers the supplied cancel
    /// callback.
    /// </summary>
    public void NotifyConversionProcessing(object sender, Action cancelAllConversions)
    {
        new ToastModel
        {
            // ProcessingToastMessage is a format string whose {0} receives a newline.
            ParagraphText = string.Format(Resource.ProcessingToastMessage, Environment.NewLine),
            ShowActualProgress = false,
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.ProgressBar | ToastTypeEnum.OneLine | ToastTypeEnum.Info,
            ActionText = Resource.Cancel,
            ToastAction = cancelAllConversions
        }.Show(sender);
    }

    /// <summary>
    /// filesCount and filesProcessed are not checked, so a value such as 12 of 10 is shown exactly
    /// as given.
    /// </summary>
    public void NotifyBatchProcessing(object sender, Action cancelAllConversions, int filesCount, int filesProcessed)
    {
        // Appends a running count such as " (3/10)" for 3 of 10 files done.
        var filesSituation = $" ({filesProcessed}/{filesCount})";

        new ToastModel
        {
            // The count is appended before formatting, so any braces in it would be read as format
            // items; the two integers contain none.
            ParagraphText = string.Format(Resource.ProcessingToastMessage + filesSituation, Environment.NewLine),
            ShowActualProgress = false,
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.ProgressBar | ToastTypeEnum.OneLine | ToastTypeEnum.Info,
            ActionText = Resource.Cancel,
            ToastAction = cancelAllConversions
        }.Show(sender);
    }

    /// <summary>
    /// The lambda captures conversionResult, so ConvertedFilePath is read at click time rather than
    /// when the toast is created.
    /// </summary>
    public void NotifyConversionSuccess(object sender, ConversionResult conversionResult)
    {
        new ToastModel
        {
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = Resource.Success,
            ParagraphText = conversionResult.ConvertedDocument.GetSuccessMessage(),
            ActionText = PlatformHelper.OpenFolder,
            ToastAction = () => _documentStorageService.OpenInFolder(conversionResult.ConvertedDocument.ConvertedFilePath),
        }.Show(sender);
    }

    /// <summary>
    /// Unlike the export overload that takes a file name, this opens folderName itself in Explorer
    /// instead of selecting a file inside it.
    /// </summary>
    public void NotifyFolderSuccess(object sender, string folderName, string message)
    {
        new ToastModel
        {
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = Resource.Success,
            ParagraphText = message,
            ActionText = PlatformHelper.OpenFolder,
            ToastAction = () => OpenFileExplorer(folderName),
        }.Show(sender);
    }

    /// <summary>
    /// The caller's message is used verbatim, with no format step, so any braces in it are shown
    /// literally.
    /// </summary>
    public void NotifyProcessing(object sender, Action cancelAllConversions, string message)
    {
        new ToastModel
        {
            ParagraphText = message,
            ShowActualProgress = false,
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.ProgressBar | ToastTypeEnum.OneLine | ToastTypeEnum.Info,
            ActionText = Resource.Cancel,
            ToastAction = cancelAllConversions
        }.Show(sender);
    }

    /// <summary>
    /// Produces the same toast as NotifyConversionProcessing; only the method name differs.
    /// </summary>
    public void NotifyExportProcessing(object sender, Action cancelAllConversions)
    {
        new ToastModel
        {
            // ProcessingToastMessage is a format string whose {0} receives a newline.
            ParagraphText = string.Format(Resource.ProcessingToastMessage, Environment.NewLine),
            ShowActualProgress = false,
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.ProgressBar | ToastTypeEnum.OneLine | ToastTypeEnum.Info,
            ActionText = Resource.Cancel,
            ToastAction = cancelAllConversions
        }.Show(sender);
    }

    public void NotifyExportSuccess(object sender, ConversionResult conversionResult)
    {
        new ToastModel
        {
            // NotifyExportPagesSuccess receives the converted file's extension as its {0} item.
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = Resource.Success,
            ParagraphText = string.Format(Resource.NotificationParagraph_ExportPagesSuccess, conversionResult.ConvertedDocument.GetConvertedExtension()),
            ActionText = PlatformHelper.OpenFolder,
            ToastAction = () => _documentStorageService.OpenInFolder(conversionResult.ConvertedDocument.ConvertedFilePath),
        }.Show(sender);
    }

    /// <summary>
    /// Opens Explorer with the given file selected, rather than opening the folder through the
    /// storage service.
    /// </summary>
    public void NotifyExportSuccess(object sender, string filename, string message)
    {
        new ToastModel
        {
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = Resource.Success,
            ParagraphText = message,
            ActionText = PlatformHelper.OpenFolder,
            ToastAction = () => OpenFileExplorerAndSelect(filename),
        }.Show(sender);
    }

    /// <summary>
    /// Also serves as the failure path of NotifyConversionEnded, which passes a fixed header and
    /// the document's error message.
    /// </summary>
    public void NotifyError(object sender, string header, string message)
    {
        new ToastModel
        {
            // Setting no ToastAction leaves the Ok button to simply dismiss the toast.
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.TwoLine | ToastTypeEnum.Error,
            HeaderText = header,
            ParagraphText = message,
            ActionText = Resource.Button_Ok,
        }.Show(sender);
    }

    private static void OpenFileExplorerAndSelect(string filePath)
    {
        // The /select switch opens the containing folder and highlights the file; the path is
        // quoted so spaces survive.
        Process.Start("explorer.exe", "/select, \"" + filePath + "\"");
    }

    /// <summary>
    /// Without /select, Explorer opens the quoted path itself; the quotes keep a path containing
    /// spaces as one argument.
    /// </summary>
    private static void OpenFileExplorer(string filePath)
    {
        Process.Start("explorer.exe", "\"" + filePath + "\"");
    }

    /// <summary>
    /// A failed result shows the error toast only, and the success toast is shown only when
    /// IsFailed is false.
    /// </summary>
    public void NotifyConversionEnded(object sender, ConversionResult conversionResult)
    {
        if (conversionResult.IsFailed)
        {
            // GetErrorMessage receives the whole result, so the text can depend on more than the
            // converted document.
            NotifyError(sender, Resource.NotificationHeader_Failed, conversionResult.ConvertedDocument.GetErrorMessage(conversionResult));
            // Returning here keeps a failed result from also reaching NotifyConversionSuccess and
            // its open-folder action.
            return;
        }

        NotifyConversionSuccess(sender, conversionResult);
    }

    /// <summary>
    /// This overload has no Action flag and no action text, so the toast offers no button to open a
    /// folder.
    /// </summary>
    public void NotifyLockPDFSuccess(object sender, string message)
    {
        new ToastModel
        {
            ToastType = ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = Resource.Success,
            ParagraphText = message,
            ActionText = string.Empty,
        }.Show(sender);
    }

    /// <summary>
    /// Adds the Action flag and an open-folder button, which the message-only overload lacks,
    /// pointing the storage service at outputPath.
    /// </summary>
    public void NotifyLockPDFSuccess(object sender, string message, string outputPath)
    {
        new ToastModel
        {
            ToastType = ToastTypeEnum.Action | ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = Resource.Success,
            ParagraphText = message,
            ActionText = PlatformHelper.OpenFolder,
            ToastAction = () => _documentStorageService.OpenInFolder(outputPath),
        }.Show(sender);
    }

    /// <summary>
    /// The header names the batch operation, and the paragraph uses a singular text when filesCount
    /// is 1, e.g. BatchConvert_Completed_One, and otherwise formats successCountText into a plural
    /// text; BatchMerge always takes the plural text. A SidePanelType outside the eight listed
    /// makes either switch expression throw a SwitchExpressionException before any toast is shown.
    /// </summary>
    public void NotifyBatchSuccess(object sender, SidePanelType sidePanel, int filesCount, int filesProcessedSuccessfully)
    {
        // Shows just the total when every file succeeded, e.g. "5", and otherwise successes over
        // total, e.g. "3 / 5".
        var successCountText = filesCount == filesProcessedSuccessfully ? $"{filesCount}" : $"{filesProcessedSuccessfully} / {filesCount}";

        // Both switch expressions are evaluated while the model is initialised, so an unlisted
        // panel type throws here and Show below is never reached.
        var toast = new ToastModel
        {
            ToastType = ToastTypeEnum.TwoLine | ToastTypeEnum.Success,
            HeaderText = sidePanel switch
            {
                SidePanelType.BatchCompress => Resource.Button_Compress,
                SidePanelType.BatchConvert => Resource.Button_Convert,
                SidePanelType.BatchConvertOfficeToPdf => Resource.OfficeToPdf,
                SidePanelType.BatchLock => Resource.Button_Protect,
                SidePanelType.BatchUnlock => Resource.Button_Unlock,
                SidePanelType.BatchMerge => Resource.Button_Merge,
                SidePanelType.BatchImageToPdf => Resource.Button_ImageToPdf,
                SidePanelType.BatchPdfToImage => Resource.Button_PdfToImage,
            },
            ParagraphText = (sidePanel) switch
            {
                SidePanelType.BatchCompress => filesCount == 1 ? Resource.BatchCompress_Completed_One : string.Format(Resource.BatchCompress_Completed_More, successCountText),
                SidePanelType.BatchConvert => filesCount == 1 ? Resource.BatchConvert_Completed_One : string.Format(Resource.BatchConvert_Completed_More, successCountText),
                SidePanelType.BatchConvertOfficeToPdf => filesCount == 1 ? Resource.BatchConvert_Completed_One : string.Format(Resource.BatchConvert_Completed_More, successCountText),
                SidePanelType.BatchLock => filesCount == 1 ? Resource.BatchProtect_Completed_One : string.Format(Resource.BatchProtect_Completed_More, successCountText),
                SidePanelType.BatchUnlock => filesCount == 1 ? Resource.BatchUnprotect_Completed_One : string.Format(Resource.BatchUnprotect_Completed_More, successCountText),
                SidePanelType.BatchMerge => string.Format(Resource.BatchMerge_Completed_More, successCountText),
                SidePanelType.BatchImageToPdf => filesCount == 1 ? Resource.BatchConvert_Completed_One : string.Format(Resource.BatchConvert_Completed_More, successCountText),
                SidePanelType.BatchPdfToImage => filesCount == 1 ? Resource.BatchConvert_Completed_One : string.Format(Resource.BatchConvert_Completed_More, successCountText),
            },
        };

        // Showing from a local rather than inline lets the toast be fully built, header and
        // paragraph included, before Show runs.
        toast.Show(sender);
    }
}
