/*
 * Runs an editing tool either on one open PDF or on a batch of documents, and keeps the command's
 * enabled state and the status, progress and result notices in step. The single-file constructor
 * leaves the document list null, and that null later picks the single-file path in ProcessAsync.
 * The batch constructor shares the batch's list and recounts its entries in state None whenever
 * the list changes. A batch run marks pending entries Waiting, runs them in parallel through
 * ProcessBatchFileAsync, and reports the counts to BatchProcessed. Subclasses supply the real work
 * by overriding the virtual hooks, whose defaults do nothing or report success, and
 * CancelAllConversions cancels the source stored by whichever run started last.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.ViewModels;
using Obvabex.Translations;

namespace Obvabex.Application.Modules.EditingTools {
    public abstract class EditingToolViewModelBase : GenericToolViewModelBase {
        private bool _isSingleFile;

        private ObservableCollection<ConvertedDocument> _convertedDocumentList;
        private int _convertiblePdfCount;

        /// <summary>
        /// Single-file mode: the document list stays null, so CanProcess, PrepareProcess and
        /// ProcessAsync all take their single-file branches.
        /// </summary>
        protected EditingToolViewModelBase(SidePanelType type, ISessionService sessionService, INotificationService notificationService,
            ITrackingService trackingService, IModalService modalService, IDocumentStorageService documentStorageService,
            DocumentViewModel parent) : base(parent, type, sessionService, notificationService, trackingService,
            modalService, documentStorageService) {
            _isSingleFile = true;
        }

        /// <summary>
        /// Batch mode keeps a reference to the batch's own list and subscribes to it, so adds and
        /// removals refresh ConvertiblePdfCount; the count stays zero until the list first changes
        /// or a run ends.
        /// </summary>
        protected EditingToolViewModelBase(SidePanelType type, ISessionService sessionService, INotificationService notificationService,
            ITrackingService trackingService, IModalService modalService, IDocumentStorageService documentStorageService,
            BatchTools.BatchProcessViewModel parent) : base(parent, type, sessionService, notificationService, trackingService,
            modalService, documentStorageService) {
            _isSingleFile = false;

            _convertedDocumentList = parent.BatchProcess.ConvertedDocument;
            _convertedDocumentList.CollectionChanged += ConvertedDocumentListOnCollectionChanged;
        }

        public override bool IsSingleFile {
            get {
                return _isSingleFile;
            }
        }

        /// <summary>
        /// A batch is runnable only when at least _minimumAmountOfFiles entries are still
        /// unconverted; e.g. with a minimum of 2 and entries in states None, Processed, None, the
        /// count is 2 and the command is enabled.
        /// </summary>
        protected override bool CanProcess(object state) {
            return IsSingleFile || (ConvertiblePdfCount >= _minimumAmountOfFiles);
        }

        protected override bool PrepareProcess() {
            // True stops the click: single-file mode always goes ahead, and a batch goes ahead only
            // when PrepareMultipleFiles returns true, as the default does.
            return ConvertedDocumentList != null && !PrepareMultipleFiles();
        }

        public void OpenInFolder(string filePath) {
            _documentStorageService.OpenInFolder(filePath);
        }

        /// <summary>
        /// A non-null list, not IsSingleFile, picks the batch path. For one file, types that
        /// CanRunAsync accepts use the awaited overload; the others get the synchronous virtual
        /// overload, which C# prefers when no third argument is given.
        /// </summary>
        protected override async Task ProcessAsync(object state) {
            if (ConvertedDocumentList != null) {
                await ProcessMultipleFiles(state);
            } else if (CurrentDocument != null) {
                if (GetEnumAttribute.CanRunAsync(Type)) {
                    await ProcessSingleFile(CurrentDocument, state, true);
                } else {
                    ProcessSingleFile(CurrentDocument, state);
                }
            }
        }

        public ObservableCollection<ConvertedDocument> ConvertedDocumentList {
            get { return _convertedDocumentList; }
            private set {
                Set(ref _convertedDocumentList, value);
            }
        }

        public int ConvertiblePdfCount {
            get { return _convertiblePdfCount; }
            private set {
                Set(ref _convertiblePdfCount, value);
            }
        }

        /// <summary>
        /// Counts entries in state None, the ones a run would queue, and then re-queries the
        /// command so its enabled state follows CanProcess.
        /// </summary>
        protected virtual void ConvertedDocumentListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            ConvertiblePdfCount = ConvertedDocumentList.Count(t => t.ConversionState == ConversionState.None); 
            ProcessCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Stores a fresh cancellation source where CancelAllConversions can reach it and shows a
        /// processing notice wired to that cancel before awaiting the subclass's work; the
        /// differentiate argument is not read.
        /// </summary>
        protected async Task ProcessSingleFile(PDFDoc doc, object state, bool differentiate = true) {
            Parent.EditingToolStatusType = EditingToolStatusType.IsProcessing;
            
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;

            _notificationService.NotifyConversionProcessing(Parent, CancelAllConversions);

            await ProcessingSingleFileAsync(doc, state, _cancellationTokenSource.Token);

            Parent.EditingToolStatusType = EditingToolStatusType.IsProcessed;
        }

        protected async Task ProcessMultipleFiles(object state) {
            var cancellationTokenSource = new CancellationTokenSource();
            var filesReady = new List<ConvertedDocument>();
            var filesProcessed = 0;
            var filesFailed = 0;
            _cancellationTokenSource = cancellationTokenSource;
            _notificationService.NotifyConversionProcessing(Parent, CancelAllConversions);

            Parent.EditingToolStatusType = EditingToolStatusType.IsProcessing;

            // Only entries still in state None are queued, so a second run skips files that
            // already finished or failed.
            foreach (var document in ConvertedDocumentList) {
                if (document.ConversionState != ConversionState.None) {
                    continue;
                }

                document.ConversionState = ConversionState.Waiting;
                filesReady.Add(document);
            }

            // Several files may run at once, so the shared counters change only through
            // Interlocked. A file reached after cancellation is marked Failed without being run.
            async Task ProcessFileAsync(ConvertedDocument document) {
                if (cancellationTokenSource.IsCancellationRequested) {
                    document.ConversionState = ConversionState.Failed;
                } else {
                    document.ConversionState = ConversionState.Processing;
                    document.ConversionState = await ProcessBatchFileAsync(document, state, _cancellationTokenSource.Token);
                }

                // A processed file that set no output name counts as changed in place, so its
                // converted name, path and size text copy the source's.
                if (document.ConversionState == ConversionState.Processed && string.IsNullOrEmpty(document.ConvertedFileName)) {
                    document.ConvertedFileName = document.SourceFileName;
                    document.ConvertedFilePath = document.SourceFilePath;
                    document.ConvertedFileSizeText = document.SourceFileSizeText;
                } else if (document.ConversionState == ConversionState.Failed) {
                    Interlocked.Increment(ref filesFailed);
                }

                // Progress reports files finished so far out of those queued; e.g. the third file
                // to finish out of five shows 3 of 5.
                _notificationService.NotifyBatchProcessing(Parent, CancelAllConversions, filesReady.Count, Interlocked.Increment(ref filesProcessed));
            }

            var stopWatch = Stopwatch.StartNew();

            // At most _degreeOfParallelism files are processed at the same time.
            var parallelOptions = new ParallelOptions {
                MaxDegreeOfParallelism = _degreeOfParallelism,
                CancellationToken = _cancellationTokenSource.Token
            };
            await filesReady.ForEachAsync(parallelOptions, ProcessFileAsync);

            // Success is finished minus failed; e.g. 5 queued with 2 failed gives 3. Zero or less
            // shows the error notice, so an empty queue reports failure too.
            var success = filesProcessed - filesFailed;

            if (success <= 0) {
                _notificationService.NotifyError(Parent, Resource.NotificationHeader_Failed, GetErrorMessage());
            } else {
                _notificationService.NotifyBatchSuccess(Parent, _sidePanelType, ConvertedDocumentList.Count, success);
            }
            
            Parent.EditingToolStatusType = EditingToolStatusType.IsProcessed;

            stopWatch.Stop();
            BatchProcessed(filesProcessed, filesFailed, (int)stopWatch.ElapsedMilliseconds, state);

            // The run changed the entries' states without changing the list, so they are counted again.
            ConvertedDocumentListOnCollectionChanged(ConvertedDocumentList, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The default reports every file as processed without doing any work, which then leads to
        /// the copy of source fields in ProcessFileAsync.
        /// </summary>
        protected virtual Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, object state, CancellationToken cancellationToken = default) {
            return Task.FromResult(ConversionState.Processed);
        }

        protected virtual void BatchProcessed(int processed, int failed, int duration, object state) {
            
        }

        protected virtual Task ProcessingSingleFileAsync(PDFDoc doc, object state, CancellationToken cancellationToken = default) {
            return Task.CompletedTask;
        }

        protected virtual void ProcessSingleFile(PDFDoc doc, object state) {

        }

        protected virtual void SingleFileProcessed() {
            
        }

        /// <summary>
        /// Cancels the stored source, if there is one; only a single open document also asks for
        /// the right side window to close.
        /// </summary>
        public virtual void CancelAllConversions() {
            _cancellationTokenSource?.Cancel(true);

            if (Parent is DocumentViewModel) {
                MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseRightSideWindow));
            }
        }

        protected virtual bool PrepareMultipleFiles() {
            return true;
        }

        /// <summary>
        /// Picks the completion text for the batch panel type, formatted with zero successes; any
        /// type not listed throws, so a failed run of another panel type ends in an exception.
        /// </summary>
        private string GetErrorMessage() {
            switch (_sidePanelType) {
                case SidePanelType.BatchCompress:      return string.Format(Resource.BatchCompress_Completed_More, 0);

                case SidePanelType.BatchConvert:
                case SidePanelType.BatchConvertOfficeToPdf:
                case SidePanelType.BatchImageToPdf:
                case SidePanelType.BatchPdfToImage:              return string.Format(Resource.BatchConvert_Completed_More, 0);

                case SidePanelType.BatchLock:          return string.Format(Resource.BatchProtect_Completed_More, 0);

                case SidePanelType.BatchUnlock:        return string.Format(Resource.BatchUnprotect_Completed_More, 0);

                case SidePanelType.BatchMerge:         return string.Format(Resource.BatchMerge_Completed_More, 0);

                default:                               throw new SwitchExpressionException(_sidePanelType);
            }
        }
    }
}
