/*
 * Runs PDF compression from a side panel, either for the open document or for a batch of files.
 * The chosen compression level is passed as the state object into the base class's processing
 * hooks. It is also stored in application settings and restored when the panel loads. A single
 * document is saved, described as a ConvertedPdf, given an output path and sent to the conversion
 * service. A batch fills the same fields on each queued document and returns a per-file state, and
 * results of both paths go to tracking events.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.ViewModels;
using Obvabex.Desktop.Services.Interfaces;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Obvabex.Application.Properties;
using ObvaBex.Desktop.Extensions;

namespace Obvabex.Application.Modules.EditingTools
{
    public class CompressViewModel : EditingToolViewModelBase
    {
        #region Fields

        private readonly ICompressionService _compressionService;
        private string _currentDocumentFileSize;
        private CompressionModel _selectedCompression;

        #endregion

        #region Properties

        /// <summary>
        /// Basic is free and Strong is marked IsPro, which IsFreeTool reads. The "side-panel"
        /// trigger is carried into tracking events for single-document runs, while batch runs
        /// overwrite the document trigger with "batch".
        /// </summary>
        public ObservableCollection<CompressionModel> CompressionList { get; } = new ObservableCollection<CompressionModel>
        {
            new CompressionModel
            {
                CompressionType = CompressionType.Basic,
                Header = Resource.CompressItem_Basic,
                Description = Resource.CompressItem_Basic_Message,
                Trigger = "side-panel",
            },
            new CompressionModel
            {
                CompressionType = CompressionType.Strong,
                Header = Resource.CompressItem_Strong,
                Description = Resource.CompressItem_Strong_Message,
                Trigger = "side-panel",
                IsPro = true
            },
        };

        public string CurrentDocumentFileSize
        {
            get => _currentDocumentFileSize;
            set => Set(ref _currentDocumentFileSize, value);
        }

        public CompressionModel SelectedCompression
        {
            get => _selectedCompression;
            set
            {
                Set(ref _selectedCompression, value);
                // Notifies IsProBadgeVisible as well, so bindings re-read it whenever the
                // selection changes.
                RaisePropertyChanged(nameof(IsProBadgeVisible));
            }
        }

        #endregion

        #region Ctor

        public CompressViewModel(
            ICompressionService compressionService,
            ITrackingService trackingService,
            IDocumentStorageService documentStorageService,
            DocumentViewModel parent)
            : base(SidePanelType.Compress, compressionService.SessionService, compressionService.NotificationService, trackingService,
                  compressionService.ModalService, documentStorageService, parent)
        {
            _compressionService = compressionService;
            // The size text is read from disk once, at construction. The batch constructor leaves
            // it unset.
            _currentDocumentFileSize = FileSizeHelper.GetFileSize(parent.CurrentOpenedDocument.FilePath);
        }

        public CompressViewModel(
           ICompressionService compressionService,
           ITrackingService trackingService,
           IDocumentStorageService documentStorageService,
           BatchProcessViewModel parent)
           : base(SidePanelType.BatchCompress, compressionService.SessionService, compressionService.NotificationService, trackingService,
                 compressionService.ModalService, documentStorageService, parent)
        {
            _compressionService = compressionService;
        }

        #endregion

        #region Methods

        protected override bool IsFreeTool()
        {
            // A missing selection counts as paid, because the null falls back to true. For
            // example, Basic gives !false = true, Strong gives false and no selection gives false.
            return !(SelectedCompression?.IsPro ?? true);
        }

        protected override void DataLoading()
        {
            // Selects the item whose enum value, as an integer, equals the stored setting and
            // deselects the rest. If the stored number matches no item, nothing is selected.
            CompressionList.ForEach(c => c.IsSelected = (int)c.CompressionType == Settings.Default.SelectedCompression);
        }

        protected async override Task ProcessingSingleFileAsync(PDFDoc doc, object state, CancellationToken cancellationToken)
        {
            // The state is expected to be the CompressionModel chosen in the panel.
            var selectedCompression = state as CompressionModel;
            var pdfFilePath = doc.GetFileName();

            //Save current document before conversion
            if (Parent is DocumentViewModel documentVM)
                documentVM.SaveFile(null);

            // Because the save runs first, the sizes and page count below describe the file as
            // just saved. ConversionMode is mapped by name, so CompressionType.Strong becomes
            // PdfConversionToMode.Strong, and Enum.Parse throws if that name does not exist.
            var compPdf = new ConvertedPdf()
            {
                SourceFileName = pdfFilePath,
                SourceFilePath = pdfFilePath,
                SourceFileSize = FileSizeHelper.GetFileSizeInBytes(pdfFilePath),
                SourceFileSizeText = FileSizeHelper.GetFileSize(pdfFilePath),
                PdfPageCount = doc.GetPageCount(),
                ConversionTrigger = selectedCompression.Trigger,
                OutputType = OutputType.Duplicate,
                FileLocationType = FileLocationSelector.FileLocationType,
                ConversionMode = (PdfConversionToMode)Enum.Parse(typeof(PdfConversionToMode), selectedCompression.CompressionType.ToString()),
            };

            // Runs after the object is filled in, because the path is derived from the populated
            // ConvertedPdf.
            compPdf.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(compPdf);

            // Output written to the welcome file's path marks the current document as not tracked.
            IsCurrentDocumentTracked = compPdf.ConvertedFilePath != GetWelcomeFilePath();

            ConversionResult result = await _compressionService.PdfConversionService.ConvertPdf(compPdf, cancellationToken);

            // Runs only after the awaited conversion returns, so the notification sees the final
            // result.
            NotifyAndTrackConversionEnded(result);
        }

        private void NotifyAndTrackConversionEnded(ConversionResult conversionResult)
        {
            _compressionService.NotificationService.NotifyConversionEnded(Parent, conversionResult);
            TrackConversion(conversionResult);
        }

        protected async override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellation)
        {
            var selectedCompression = state as CompressionModel;
            var compDocument = document as ConvertedPdf;

            // Marked Processing before the await, so the batch list shows progress while the
            // conversion runs.
            compDocument.ConversionState = ConversionState.Processing;

            // properties assigned here will be used later on for tracking
            compDocument.ConversionTrigger = "batch";
            compDocument.OutputType = FileLocationSelector.OutputType;
            compDocument.ConversionMode = (PdfConversionToMode)Enum.Parse(typeof(PdfConversionToMode), selectedCompression.CompressionType.ToString());
            // Writing to the source location forces the OriginalFolder location type, whatever the
            // selector holds.
            compDocument.FileLocationType = FileLocationSelector.OutputType == OutputType.SourceLocation ? FileLocationType.OriginalFolder : FileLocationSelector.FileLocationType;
            compDocument.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(document);

            ConversionResult result = await _compressionService.PdfConversionService.ConvertPdf(compDocument, cancellation);

            // Cancellation is checked before the result, so a cancelled file is Failed even if its
            // conversion finished. It then gets no failure reason and no tracking event.
            if (cancellation.IsCancellationRequested)
            {
                compDocument.ConversionState = ConversionState.Failed;
            }
            else if (result.IsFailed)
            {
                // Only failed batch files are tracked one by one; successful ones count toward the
                // summary in BatchProcessed.
                TrackConversion(result);
                compDocument.FailureReason = Resource.BatchCompress_Failure_Generic;
                compDocument.ConversionState = ConversionState.Failed;
            }
            else
            {
                compDocument.ConversionState = ConversionState.Processed;
            }

            // Returns the state just set, which the base class can tally into processed and failed
            // counts.
            return compDocument.ConversionState;
        }

        protected override void BatchProcessed(int processed, int failed, int duration, object state)
        {
            var compressionModel = state as CompressionModel;
            // Sends one summary event with the level name in lower case, such as "basic". It also
            // passes the processed count, the duration, the output type as an integer, a flag set
            // when any file failed, and an empty message.
            TrackEventAsyncCommand.Execute(Event.Tool.BatchCompressed(
                compressionModel.CompressionType.ToString().ToLower(),
                compressionModel.Trigger,
                processed,
                duration,
                (int)FileLocationSelector.OutputType,
                failed > 0,
                ""));
        }

        private void TrackConversion(ConversionResult conversionResult)
        {
            // Mode, trigger, size and page count come from the document attached to the result,
            // which the processing methods filled in before conversion.
            var compDocument = conversionResult.ConvertedDocument as ConvertedPdf;

            TrackEventAsyncCommand.Execute(Event.Tool.PdfCompressed(
                                                    compDocument.ConversionMode.ToString().ToLower(),
                                                    compDocument.ConversionTrigger,
                                                    compDocument.SourceFileSize,
                                                    compDocument.PdfPageCount,
                                                    conversionResult.ElapsedMilliseconds,
                                                    conversionResult.IsFailed,
                                                    conversionResult.ExceptionMessage));
        }

        protected override void SaveToolSettings(object state)
        {
            var compressionModel = state as CompressionModel;

            // The integer stored here is what DataLoading compares against. A null state leaves
            // the setting unchanged, but the base method still runs.
            if (compressionModel != null)
                Settings.Default.SelectedCompression = (int)compressionModel.CompressionType;

            base.SaveToolSettings(state);
        }

        #endregion

    }
}
