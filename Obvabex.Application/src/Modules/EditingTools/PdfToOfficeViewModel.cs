/*
 * Converts a PDF to Word, Excel or PowerPoint along one of two paths, chosen by the constructor: a
 * single open document through ProcessingSingleFileAsync, or each file of a batch through
 * ProcessBatchFileAsync, followed by BatchProcessed once with the totals. In both paths the state
 * argument is the selected ConversionModel. Its type is mapped by name to a PdfConversionToMode,
 * FileLocationSelector yields the output path, and PdfConversionService.ConvertPdf does the
 * conversion. Results go to tracking through TrackConversion and, for single files, also to the
 * notification service.
 */
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Converts the open PDF, or each PDF of a batch, to Word, Excel or PowerPoint.
    /// </summary>
    public class PdfToOfficeViewModel : EditingToolViewModelBase
    {
        #region Fields

        /// <summary>
        /// Supplies the PDF conversion service here, and the notification, session and modal
        /// services that the constructors pass to the base.
        /// </summary>
        private readonly IConversionService _conversionService;

        #endregion

        #region Properties

        /// <summary>
        /// The selected entry is the command's state.
        /// </summary>
        public ObservableCollection<ConversionModel> ConversionList { get; } = new ObservableCollection<ConversionModel>
        {
            new ConversionModel
            {
                // Word is the entry selected at start. The Trigger side-panel is what single
                // conversions report; the batch path overwrites it with batch.
                ConversionType = ConversionType.Docx,
                Header = Resource.Convert_PdfToWord,
                Trigger = "side-panel",
                Filter = "Word (*.docx)|*.docx",
                IsSelected = true
            },
            new ConversionModel
            {
                ConversionType = ConversionType.Xlsx,
                Header = Resource.Convert_PdfToExcel,
                Trigger = "side-panel",
                Filter = "Excel (*.xlsx)|*.xlsx"
            },
            new ConversionModel
            {
                ConversionType = ConversionType.Pptx,
                Header = Resource.Convert_PdfToPowerPoint,
                Trigger = "side-panel",
                Filter = "PowerPoint (*.pptx)|*.pptx"
            },
        };

        #endregion

        #region Ctor

        /// <summary>
        /// Single-document constructor: it runs under SidePanelType.Convert with the document view
        /// as parent, which is what lets ProcessingSingleFileAsync save that document first.
        /// </summary>
        public PdfToOfficeViewModel(
            IConversionService conversionService,
            ITrackingService trackingService,
            IDocumentStorageService documentStorageService,
            DocumentViewModel parent)
            : base(SidePanelType.Convert, conversionService.SessionService, conversionService.NotificationService, trackingService,
                  conversionService.ModalService, documentStorageService, parent)
        {
            _conversionService = conversionService;
        }

        /// <summary>
        /// Batch constructor: it takes the same services but runs under SidePanelType.BatchConvert
        /// with the batch view as parent, so the save step in ProcessingSingleFileAsync does not
        /// apply.
        /// </summary>
        public PdfToOfficeViewModel(
            IConversionService conversionService,
            ITrackingService trackingService,
            IDocumentStorageService documentStorageService,
            BatchProcessViewModel parent)
            : base(SidePanelType.BatchConvert, conversionService.SessionService, conversionService.NotificationService, trackingService,
                  conversionService.ModalService, documentStorageService, parent)
        {
            _conversionService = conversionService;
        }

        #endregion

        #region Methods

        protected async override Task ProcessingSingleFileAsync(PDFDoc doc, object state, CancellationToken cancellationToken)
        {
            // state must be a ConversionModel; it is read below without a null check.
            var selectedConversion = state as ConversionModel;
            // The document's file name serves as both the source name and the source path.
            var pdfFilePath = doc.GetFileName();

            //Save current document before conversion
            if (Parent is DocumentViewModel documentVM)
                documentVM.SaveFile(null);

            var convertedPdf = new ConvertedPdf()
            {
                SourceFileName = pdfFilePath,
                SourceFilePath = pdfFilePath,
                SourceFileSize = FileSizeHelper.GetFileSizeInBytes(pdfFilePath),
                SourceFileSizeText = FileSizeHelper.GetFileSize(pdfFilePath),
                PdfPageCount = doc.GetPageCount(),
                ConversionTrigger = selectedConversion.Trigger,
                FileLocationType = FileLocationSelector.FileLocationType,
                // By name: the numbers of ConversionType and PdfConversionToMode differ.
                ConversionMode = (PdfConversionToMode)Enum.Parse(typeof(PdfConversionToMode), selectedConversion.ConversionType.ToString()),
            };

            // The extension comes from the mode, so Docx gives .docx, and the selector builds the
            // output path from it.
            convertedPdf.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(convertedPdf, GetExtension(convertedPdf));

            ConversionResult result = await _conversionService.PdfConversionService.ConvertPdf(convertedPdf, cancellationToken);

            // Notification and tracking run for failed and successful results alike.
            _conversionService.NotificationService.NotifyConversionEnded(Parent, result);
            TrackConversion(result);
        }

        protected async override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellation)
        {
            var selectedConversion = state as ConversionModel;
            var convertedPdf = document as ConvertedPdf;

            // Set before the await, so the file reads as Processing for the whole conversion.
            convertedPdf.ConversionState = ConversionState.Processing;

            // properties assigned here will be used later on for tracking
            convertedPdf.ConversionTrigger = "batch";
            // OutputType is set only on the batch path.
            convertedPdf.OutputType = FileLocationSelector.OutputType;
            convertedPdf.ConversionMode = (PdfConversionToMode)Enum.Parse(typeof(PdfConversionToMode), selectedConversion.ConversionType.ToString());
            convertedPdf.FileLocationType = FileLocationSelector.FileLocationType;
            // document and convertedPdf are the same object, so the path is built from the fields
            // set just above.
            convertedPdf.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(document, GetExtension(convertedPdf));

            ConversionResult result = await _conversionService.PdfConversionService.ConvertPdf(convertedPdf, cancellation);

            // Cancellation is checked before the result. A file whose conversion ends while
            // cancellation is requested is therefore marked Failed, gets no FailureReason and is
            // not tracked.
            if (cancellation.IsCancellationRequested)
            {
                convertedPdf.ConversionState = ConversionState.Failed;
            }
            else if (result.IsFailed)
            {
                // Only failed files are tracked one by one here; successes reach tracking only
                // through the totals in BatchProcessed.
                TrackConversion(result);
                convertedPdf.FailureReason = convertedPdf.GetErrorMessage(result);
                convertedPdf.ConversionState = ConversionState.Failed;
            }
            else
            {
                convertedPdf.ConversionState = ConversionState.Processed;
            }

            return convertedPdf.ConversionState;
        }

        /// <summary>
        /// Sends one summary event per batch. For Xlsx the type goes as xlsx and the trigger as
        /// batch, and the output type is sent as its number. Only whether any file failed is sent,
        /// not the failure count.
        /// </summary>
        protected override void BatchProcessed(int processed, int failed, int duration, object state)
        {
            var conversionModel = state as ConversionModel;
            TrackEventAsyncCommand.Execute(Event.Tool.BatchConverted(
                conversionModel.ConversionType.ToString().ToLower(),
                "batch",
                processed,
                duration,
                (int)FileLocationSelector.OutputType,
                failed > 0,
                ""));
        }

        /// <summary>
        /// Relies on each PdfConversionToMode name matching its file extension: Pptx gives .pptx.
        /// </summary>
        private static string GetExtension(ConvertedPdf convertedPdf) => "." + convertedPdf.ConversionMode.ToString().ToLower();

        private void TrackConversion(ConversionResult conversionResult)
        {
            // Reads the document back from the result, so the tracked fields are those set before
            // ConvertPdf, such as a ConversionTrigger of side-panel or batch.
            var convertedPdf = conversionResult.ConvertedDocument as ConvertedPdf;

            TrackEventAsyncCommand.Execute(Event.Tool.PdfConverted(
                                                    convertedPdf.ConversionMode.ToString().ToLower(),
                                                    convertedPdf.ConversionTrigger,
                                                    convertedPdf.SourceFileSize,
                                                    convertedPdf.PdfPageCount,
                                                    conversionResult.ElapsedMilliseconds,
                                                    conversionResult.IsFailed,
                                                    conversionResult.ExceptionMessage));
        }

        #endregion
    }
}
