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
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Exports the pages, or the embedded images, of the open PDF or of each PDF of a batch as JPEG
    /// or PNG files into a folder next to the output location.
    /// </summary>
    public class PdfToImageViewModel : EditingToolViewModelBase
    {
        #region Fields

        private readonly IPdfToImageService _pdfToImageService;
        private readonly IConversionService _conversionService;
        private bool _exportImages;

        #endregion

        #region Properties

        /// <summary>
        /// The selected entry is the command's state.
        /// </summary>
        public ObservableCollection<ConversionModel> ConversionList { get; } = new ObservableCollection<ConversionModel>
        {
            new ConversionModel
            {
                ConversionType = ConversionType.Jpeg,
                Header = Resource.FormatJpg,
                Trigger = "side-panel",
                IsSelected = true
            },
            new ConversionModel
            {
                ConversionType = ConversionType.Png,
                Header = Resource.FormatPng,
                Trigger = "side-panel"
            },
        };

        /// <summary>
        /// When set, the embedded images are extracted instead of rendering whole pages.
        /// </summary>
        public bool ExportImages
        {
            get => _exportImages;
            set => Set(ref _exportImages, value);
        }

        #endregion

        #region Ctor

        public PdfToImageViewModel(
            IPdfToImageService pdfToImageService,
            IConversionService conversionService,
            ITrackingService trackingService,
            IDocumentStorageService documentStorageService,
            DocumentViewModel parent)
            : base(SidePanelType.PdfToImage, conversionService.SessionService, conversionService.NotificationService, trackingService,
                  conversionService.ModalService, documentStorageService, parent)
        {
            _pdfToImageService = pdfToImageService;
            _conversionService = conversionService;
        }

        public PdfToImageViewModel(
            IPdfToImageService pdfToImageService,
            IConversionService conversionService,
            ITrackingService trackingService,
            IDocumentStorageService documentStorageService,
            BatchProcessViewModel parent)
            : base(SidePanelType.BatchPdfToImage, conversionService.SessionService, conversionService.NotificationService, trackingService,
                  conversionService.ModalService, documentStorageService, parent)
        {
            _pdfToImageService = pdfToImageService;
            _conversionService = conversionService;
        }

        #endregion

        #region Methods

        protected async override Task ProcessingSingleFileAsync(PDFDoc doc, object state, CancellationToken cancellationToken)
        {
            // state must be a ConversionModel; the reads of Trigger and ConversionType below
            // assume it is not null.
            var selectedConversion = state as ConversionModel;
            var pdfFilePath = doc.GetFileName();

            //Save current document before conversion
            if (Parent is DocumentViewModel documentVM)
                documentVM.SaveFile(null);

            // The sizes are read after the save above, so they describe the file the conversion
            // reads.
            var convertedPdf = new ConvertedPdf()
            {
                SourceFileName = pdfFilePath,
                SourceFilePath = pdfFilePath,
                SourceFileSize = FileSizeHelper.GetFileSizeInBytes(pdfFilePath),
                SourceFileSizeText = FileSizeHelper.GetFileSize(pdfFilePath),
                PdfPageCount = doc.GetPageCount(),
                ConversionTrigger = selectedConversion.Trigger,
                FileLocationType = FileLocationSelector.FileLocationType,
            };

            ConversionResult result = await ConvertAsync(convertedPdf, selectedConversion, cancellationToken);

            // Notification and tracking happen for both success and failure.
            _conversionService.NotificationService.NotifyConversionEnded(Parent, result);
            TrackConversion(result);
        }

        protected async override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellation)
        {
            var selectedConversion = state as ConversionModel;
            var convertedPdf = document as ConvertedPdf;

            // Processing is shown only while the conversion runs; every path below replaces it.
            convertedPdf.ConversionState = ConversionState.Processing;

            // properties assigned here will be used later on for tracking
            convertedPdf.ConversionTrigger = "batch";
            convertedPdf.FileLocationType = FileLocationSelector.FileLocationType;

            ConversionResult result = await ConvertAsync(convertedPdf, selectedConversion, cancellation);

            // Cancellation takes precedence over the result: a cancelled file counts as failed and
            // is not tracked, whatever the conversion returned.
            if (cancellation.IsCancellationRequested)
            {
                convertedPdf.ConversionState = ConversionState.Failed;
            }
            else if (result.IsFailed)
            {
                TrackConversion(result);
                // Only the no-images message is shown as it is; any other failure gets the generic
                // text.
                convertedPdf.FailureReason = result.ExceptionMessage == Resource.PdfToImage_NoImagesFound ? Resource.PdfToImage_NoImagesFound : Resource.BatchConvert_Failure_Generic;
                convertedPdf.ConversionState = ConversionState.Failed;
            }
            else
            {
                convertedPdf.ConversionState = ConversionState.Processed;
            }

            return convertedPdf.ConversionState;
        }

        /// <summary>
        /// The images go into a folder named after the PDF, e.g. x.pdf gives the folder x_images.
        /// </summary>
        private Task<ConversionResult> ConvertAsync(ConvertedPdf convertedPdf, ConversionModel selectedConversion, CancellationToken cancellationToken)
        {
            // The mapping is by name, so each ConversionType offered here needs a
            // PdfConversionToMode member of the same name, or Enum.Parse throws.
            convertedPdf.ConversionMode = (PdfConversionToMode)Enum.Parse(typeof(PdfConversionToMode), selectedConversion.ConversionType.ToString());
            // An empty extension plus the suffix makes this path a folder rather than a file.
            convertedPdf.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(convertedPdf, string.Empty, "_images");
            // CreateDirectory does nothing when the folder already exists, so a repeated export
            // reuses the same folder.
            Directory.CreateDirectory(convertedPdf.ConvertedFilePath);

            var options = new PdfToImageOptions
            {
                Format = selectedConversion.ConversionType == ConversionType.Png ? ImageFormat.Png : ImageFormat.Jpeg,
                ExportImages = ExportImages
            };

            return _pdfToImageService.ConvertPdf(convertedPdf, options, cancellationToken);
        }

        protected override void BatchProcessed(int processed, int failed, int duration, object state)
        {
            var conversionModel = state as ConversionModel;
            // ExportImages is sent as 0 or 1, in the argument where PdfToOfficeViewModel sends the
            // output type.
            TrackEventAsyncCommand.Execute(Event.Tool.BatchConverted(
                conversionModel.ConversionType.ToString().ToLower(),
                "batch",
                processed,
                duration,
                Convert.ToInt32(ExportImages),
                failed > 0,
                ""));
        }

        private void TrackConversion(ConversionResult conversionResult)
        {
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
