/*
 * Turns the pages selected in the thumbnail grid into the PDF files the extract tool writes.
 * CompositionChanged builds ExtractModel rows from the selection: one per page when
 * IsSeparateFiles is on, or a single combined row otherwise. It merges them into Items by diff, so
 * matching rows are kept. ProcessAsync copies the chosen pages out of the open document, either in
 * parallel into a new timestamped folder or as one file at the chosen path. It then reports
 * progress and success, records the run, clears the selection and leaves grid mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using pdftron.PDF;
using pdftron.SDF;
using Rg.DiffUtils;
using Obvabex.Application.Helpers;
using Obvabex.Application.Models;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using Obvabex.Translations;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using Event = ObvaBex.Desktop.Tracking.Event.Tool;

namespace Obvabex.Application.Modules.GridView
{
    public class ExtractViewModel : GridViewToolViewModelBase
    {
        private bool _isSeparateFiles;

        public ExtractViewModel(
            ThumbnailsViewModel parent,
            ISessionService sessionService,
            INotificationService notificationService,
            ITrackingService trackingService,
            IModalService modalService,
            IDocumentStorageService documentStorageService) : base(parent, SidePanelType.Extract, sessionService, notificationService, trackingService, modalService, documentStorageService)
        {
            // Rows are matched by ExtractDiffHandler, so a row whose page is unchanged is updated
            // in place instead of being replaced.
            Items = new DiffObservableCollection<ExtractModel>(new ExtractDiffHandler(), new DiffOptions { AllowBatching = false });
            RemoveCommand = new RelayCommand<ExtractModel>(Remove);

            // Fills Items from whatever selection exists when the tool is created.
            CompositionChanged();
        }

        public bool IsSeparateFiles
        {
            get => _isSeparateFiles;
            set
            {
                // Set returns false when the value is unchanged, so the list is rebuilt only on a
                // real switch.
                if (Set(ref _isSeparateFiles, value))
                {
                    CompositionChanged();
                }
            }
        }

        /// <summary>
        /// Returns one of two fixed strings depending on whether any thumbnail is selected;
        /// CompositionChanged raises it again at its end.
        /// </summary>
        public string SelectedPagesHeader => _thumbnails.SelectedThumbnails.Count() == 0 ? "GettingStarted" : "SelectedPages";

        public DiffObservableCollection<ExtractModel> Items { get; private set; }

        public override bool IsSingleFile => Items.Count == 1;

        /// <summary>
        /// True from two selected thumbnails upward, for example false when one page is selected.
        /// </summary>
        public bool CanExtractFiles => _thumbnails.SelectedThumbnails.Count() > 1;

        public override void CompositionChanged()
        {
            var extractItems = new List<ExtractModel>();

            // Separate mode leaves out insert thumbnails, while the combined branch below takes
            // SelectedThumbnails as they are.
            if (IsSeparateFiles)
            {
                extractItems.AddRange(
                    _thumbnails
                        .ThumbnailList
                        .Where(x => x.IsSelected && !x.IsInsert)
                        .Select(
                            x => new ExtractModel
                            {
                                DocumentName = Path.GetFileNameWithoutExtension(_thumbnails.Parent.CurrentOpenedDocument.FilePath),
                                SelectedPage = x.PageNumber
                            }));
            }
            else
            {
                // With nothing selected Items ends up empty, so IsSingleFile becomes false.
                if (_thumbnails.SelectedThumbnails.Any())
                {
                    extractItems.Add(
                        new ExtractModel
                        {
                            DocumentName = Path.GetFileNameWithoutExtension(_thumbnails.Parent.CurrentOpenedDocument.FilePath),
                            SelectedPages = _thumbnails.SelectedThumbnails.Select(x => x.PageNumber).ToArray()
                        });
                }
            }

            // Merges by diff rather than resetting the collection, using ExtractDiffHandler to
            // keep matching rows.
            Items.ReplaceDiff(extractItems);

            // Raised after Items is updated, because IsSingleFile and the other derived values
            // read the new state.
            ProcessCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(IsSingleFile));
            RaisePropertyChanged(nameof(CanExtractFiles));
            RaisePropertyChanged(nameof(SelectedPagesHeader));
        }

        protected override bool CanProcess(object state)
        {
            return _thumbnails.SelectedThumbnails.Any();
        }

        protected override async Task ProcessAsync(object state)
        {
            var document = CurrentDocument;
            // Without an open document nothing is written and no notification is shown.
            if (document == null)
            {
                return;
            }

            var operationCancellationTokenSource = new CancellationTokenSource();
            var pageCount = document.GetPageCount();
            // ToList takes copies of the selection and rows, so selection changes during the
            // awaits below do not alter this run.
            var thumbnails = _thumbnails.SelectedThumbnails.ToList();
            var filesReady = Items.ToList();
            var filesProcessed = 0;

            // Stored in the shared field so CancelAllConversions, handed to the processing
            // notification, can cancel the parallel loop.
            _cancellationTokenSource = operationCancellationTokenSource;

            _notificationService.NotifyProcessing(_parent, CancelAllConversions, Resource.ExtractingPages);

            var fileName = Path.GetFileNameWithoutExtension(_thumbnails.Parent.CurrentOpenedDocument.FilePath);
            var folder = Path.GetDirectoryName(_thumbnails.Parent.CurrentOpenedDocument.FilePath);

            // The "{0}" placeholder is kept in the path and later replaced with a page number or
            // "extracted"; the path is no format string, as names may hold braces.
            var changedPath = FileLocationSelector.GetFilePath(Path.Combine(folder, fileName + @"-{0}.pdf"));
            var changedName = Path.GetFileName(changedPath);

            // Separate files go to a new folder beside the chosen path. The folder is named after
            // the document, followed by the local time as yyyyMMddHHmmss and "_extract", so runs
            // at least a second apart get distinct folders.
            var extendedChangedFolder = Path.Combine(Path.GetDirectoryName(changedPath), string.Format("{0}_{1:yyyyMMddHHmmss}_extract", fileName, DateTime.Now));
            Directory.CreateDirectory(extendedChangedFolder);
            // Keeps the chosen file name, still holding {0}, inside that new folder.
            var extendedChangedPath = Path.Combine(extendedChangedFolder, changedName);

            if (IsSeparateFiles)
            {
                var options = new ParallelOptions
                {
                    MaxDegreeOfParallelism = _degreeOfParallelism,
                    CancellationToken = _cancellationTokenSource.Token
                };

                // Up to _degreeOfParallelism rows are written at once, and the token lets
                // CancelAllConversions stop the loop.
                await filesReady.ForEachAsync(
                    options,
                    item =>
                    {
                        using (var extractedDocument = new PDFDoc())
                        {
                            using (var set = new PageSet())
                            {
                                // A row with page 0 copies every page, from 1 to the page count.
                                if (item.SelectedPage == 0)
                                {
                                    set.AddRange(1, document.GetPageCount(), PageSet.Filter.e_all);
                                }
                                else
                                {
                                    set.AddPage(item.SelectedPage);
                                }

                                // The workers share the source document, so each takes its lock to copy pages.
                                document.Lock();
                                try
                                {
                                    extractedDocument.InsertPages(1, document, set, PDFDoc.InsertFlag.e_none);
                                }
                                finally
                                {
                                    document.Unlock();
                                }

                                // For page 5 and a chosen name report-{0}.pdf, this saves
                                // report-5.pdf inside the new folder.
                                extractedDocument.Save(extendedChangedPath.Replace("{0}", item.SelectedPage.ToString()), SDFDoc.SaveOptions.e_compatibility);
                                // Interlocked keeps the shared counter exact across workers; each
                                // notification carries the new count, such as 3 of 10.
                                _notificationService.NotifyBatchProcessing(Parent, CancelAllConversions, filesReady.Count, Interlocked.Increment(ref filesProcessed));
                            }

                            return Task.CompletedTask;
                        }
                    });

                // filesProcessed is read after all workers finish, so a single row selects the
                // singular message.
                _notificationService.NotifyFolderSuccess(_parent, extendedChangedFolder, filesProcessed == 1 ? Resource.PagesExtractedOne : Resource.PagesExtractedMore);
            }
            else
            {
                var options = new ParallelOptions { MaxDegreeOfParallelism = 1, CancellationToken = _cancellationTokenSource.Token };
                using (var extractedDocument = new PDFDoc())
                {
                    using (var set = new PageSet())
                    {
                        // Pages are added in selection order and inserted into the new document
                        // starting at page 1.
                        foreach (var thumbnail in thumbnails)
                        {
                            set.AddPage(thumbnail.PageNumber);
                        }

                        // The copy and save run on a pool thread rather than the calling thread.
                        await Task.Run(
                            () =>
                            {
                                extractedDocument.InsertPages(1, document, set, PDFDoc.InsertFlag.e_none);
                                // The combined file replaces {0} with "extracted", giving for
                                // example report-extracted.pdf at the chosen path rather than in a
                                // new folder.
                                extractedDocument.Save(changedPath.Replace("{0}", "extracted"), SDFDoc.SaveOptions.e_compatibility);
                            });

                        _notificationService.NotifyExportSuccess(_parent, changedPath.Replace("{0}", "extracted"), thumbnails.Count == 1 ? Resource.PagesExtractedOne : Resource.PagesExtractedMore);
                    }
                }
            }

            // Runs after either branch completes. It records the selected and total page counts
            // and the mode, then deselects every thumbnail and returns the grid to GridMode.None.
            TrackEventAsyncCommand.Execute(Event.Extract(thumbnails.Count, pageCount, IsSeparateFiles));
            _thumbnails.ThumbnailList.ForEach(thumbnail => thumbnail.IsSelected = false);
            _thumbnails.Mode = GridMode.None;
        }

        private void CancelAllConversions()
        {
            // The null check covers the case where no run has started yet. throwOnFirstException
            // makes Cancel rethrow the first exception raised by a registered callback.
            _cancellationTokenSource?.Cancel(throwOnFirstException: true);
        }

        public RelayCommand<ExtractModel> RemoveCommand { get; }

        /// <summary>
        /// Removing a row deselects its page. The combined row has SelectedPage 0, so removing it
        /// deselects every thumbnail.
        /// </summary>
        private void Remove(ExtractModel model)
        {
            foreach (var thumbnail in _thumbnails.ThumbnailList)
            {
                if (thumbnail.PageNumber == model.SelectedPage || model.SelectedPage == 0)
                {
                    thumbnail.IsSelected = false;
                }
            }
        }
    }
}
