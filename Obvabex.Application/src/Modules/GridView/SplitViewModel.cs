/*
 * Drives the split tool in the thumbnail grid. Each thumbnail marked IsSplitSelected, except page
 * 1, starts a new part, and CompositionChanged turns those marks into the Items list of page
 * ranges. ProcessAsync copies each range from the open document into its own PDF inside a new
 * folder, then reports and tracks the split, clears all marks and resets the grid mode. Removing a
 * part clears the mark at its start page, and CancelAllConversions cancels a running batch.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using pdftron;
using pdftron.PDF;
using Rg.DiffUtils;
using Obvabex.Application.Helpers;
using Obvabex.Application.Models;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;

namespace Obvabex.Application.Modules.GridView;

public class SplitViewModel : GridViewToolViewModelBase
{
    public SplitViewModel(ThumbnailsViewModel parent, ISessionService sessionService, INotificationService notificationService, ITrackingService trackingService, IModalService modalService, IDocumentStorageService documentStorageService) :
        base(parent, SidePanelType.Split, sessionService, notificationService, trackingService, modalService, documentStorageService)
    {
        // Batching is turned off on the diff collection. CompositionChanged runs at once so that
        // Items matches any marks the thumbnails already carry.
        Items = new DiffObservableCollection<SplitModel>(new SplitDiffHandler(), new DiffOptions { AllowBatching = false });
        RemoveCommand = new RelayCommand<SplitModel>(Remove, false);
        CompositionChanged();
    }

    public bool? SplitAfterEveryPage
    {
        get
        {
            var selectedThumbsCount = _thumbnails.ThumbnailList.Count(x => x.IsSplitSelected);
            switch (selectedThumbsCount)
            {
                // Page 1 can never start a split, so every page but the first selected counts as
                // "every page". Example: with 10 pages, 9 selected gives true.
                case var count when count > 0 && count >= _thumbnails.ThumbnailList.Count - 1:
                    return true;
                // No marks gives false, and a partial selection such as 4 of 10 pages gives null.
                // A one-page document can only reach false, because a count of 0 fails the first
                // case.
                case 0:
                    return false;
                default:
                    return null;
            }
        }
        set
        {
            // Null counts as false. Only pages after the first are touched, and the parts are
            // rebuilt afterwards.
            _thumbnails.ThumbnailList.ForEach(x => x.IsSplitSelected = value ?? false, x => x.PageNumber > 1);
            CompositionChanged();
        }
    }

    public string SelectedSplitLinesHeader
    {
        get
        {
            var selectedThumbsCount = _thumbnails.ThumbnailList.Count(x => x.IsSplitSelected);
            switch (selectedThumbsCount)
            {
                case 0:
                    return "GettingStarted";
                default:
                    return "InsertOn";
            }
        }
    }

    public DiffObservableCollection<SplitModel> Items { get; private set; }

    /// <summary>
    /// A single part arises only when page 1 is the sole mark, since any other mark yields at least
    /// two parts.
    /// </summary>
    public override bool IsSingleFile => Items.Count == 1;

    public override bool IsToolViewChanged => Items.Count > 1;

    public override void CompositionChanged()
    {
        // Example: 10 pages with pages 4 and 8 marked give parts 1-3 (number 1, not removable),
        // 4-7 (number 2) and 8-10 (number 3). Each mark closes the previous part one page before
        // itself.
        var splitItems = new List<SplitModel>();
        var startPage = 1;
        foreach (var thumbnail in _thumbnails.ThumbnailList)
        {
            if (thumbnail.IsSplitSelected && thumbnail.PageNumber > 1)
            {
                splitItems.Add(new SplitModel
                {
                    DocumentName = Path.GetFileNameWithoutExtension(_thumbnails.Parent.CurrentOpenedDocument.FilePath),
                    DocumentNumber = splitItems.Count + 1,
                    StartPage = startPage,
                    EndPage = thumbnail.PageNumber - 1,
                    CanBeRemoved = startPage > 1,
                });
                startPage = thumbnail.PageNumber;
            }
        }

        // The closing part, up to the highest page number, is added whenever anything is marked,
        // page 1 included, so no marks leave Items empty.
        if (_thumbnails.ThumbnailList.Count(x => x.IsSplitSelected) > 0)
        {
            splitItems.Add(new SplitModel
            {
                DocumentName = Path.GetFileNameWithoutExtension(_thumbnails.Parent.CurrentOpenedDocument.FilePath),
                DocumentNumber = splitItems.Count + 1,
                StartPage = startPage,
                EndPage = _thumbnails.ThumbnailList.Max(x => x.PageNumber),
                CanBeRemoved = startPage > 1,
            });
        }

        Items.ReplaceDiff(splitItems);

        // Process availability and the derived properties read the marks, so their notices follow
        // the rebuild.
        ProcessCommand.RaiseCanExecuteChanged();
        RaisePropertyChanged(nameof(IsSingleFile));
        RaisePropertyChanged(nameof(SplitAfterEveryPage));
        RaisePropertyChanged(nameof(SelectedSplitLinesHeader));
    }

    protected override bool CanProcess(object state) => Items.Count > 1;

    protected override async Task ProcessAsync(object state)
    {
        var document = CurrentDocument;
        if (document == null)
        {
            return;
        }
        // The source is stored in the shared field so the cancel action handed to the processing
        // notice reaches this run.
        var cancellationTokenSource = new CancellationTokenSource();

        var pageCount = document.GetPageCount();

        // Create a copy of files that are ready for processing.
        var filesReady = Items.ToList();
        var filesProcessed = 0;

        _cancellationTokenSource = cancellationTokenSource;
        _notificationService.NotifyProcessing(_parent, CancelAllConversions, Resource.SplitToastMessage);

        // Build and create output-path for extended-split PDFs
        var docName = Path.GetFileNameWithoutExtension(_thumbnails.Parent.CurrentOpenedDocument.FilePath);
        var folder = Path.GetDirectoryName(_thumbnails.Parent.CurrentOpenedDocument.FilePath);
        // The path holds a literal {0} that is later replaced with each part's DocumentNumber; the
        // path is no format string, as names may hold braces.
        var changedPath = FileLocationSelector.GetFilePath(Path.Combine(folder, $"{docName}-{{0}}.pdf"));
        var fileName = Path.GetFileName(changedPath); // Fetch filename eg. "name-{0}.pdf" etc.

        // create a dedicated folder for this split (avoids collisions)
        var extendedChangedFolder = Path.Combine(
            Path.GetDirectoryName(changedPath),
            $"{docName}_{DateTime.Now:yyyyMMddHHmmss}_split"
        );
        Directory.CreateDirectory(extendedChangedFolder);
        // This path still holds the {0} placeholder, and each part replaces it with its
        // DocumentNumber when saving. For example, if the file name is report-{0}.pdf, part 2
        // saves as report-2.pdf inside the new folder.
        var extendedChangedPath = Path.Combine(extendedChangedFolder, fileName);

        var options = new ParallelOptions
        {
            MaxDegreeOfParallelism = _degreeOfParallelism,
            CancellationToken = _cancellationTokenSource.Token
        };

        Task SplitDocumentAsync(SplitModel item)
        {
            // The work is synchronous and the method returns a completed task. The range covers
            // StartPage to EndPage inclusive, taking every page.
            using var splitDocument = new PDFDoc();
            using var range = new PageSet();
            range.AddRange(item.StartPage, item.EndPage, PageSet.Filter.e_all);
            // The parts share the source document, so each takes its lock to copy pages.
            document.Lock();
            try
            {
                splitDocument.InsertPages(1, document, range, PDFDoc.InsertFlag.e_none);
            }
            finally
            {
                // Unlocking in finally keeps a failed copy from leaving the source locked for the
                // other parts. Saving happens after the lock is released, so saves can overlap.
                document.Unlock();
            }

            splitDocument.Save(extendedChangedPath.Replace("{0}", item.DocumentNumber.ToString()), pdftron.SDF.SDFDoc.SaveOptions.e_compatibility);

            _notificationService.NotifyBatchProcessing(Parent, CancelAllConversions, filesReady.Count, Interlocked.Increment(ref filesProcessed));
            return Task.CompletedTask;
        }

        await filesReady.ForEachAsync(options, item => SplitDocumentAsync(item));

        _notificationService.NotifyFolderSuccess(_parent, extendedChangedFolder, Resource.SplitSucceeded);

        // Tracking reads SplitAfterEveryPage before the marks are cleared on the next line; with
        // the order swapped it would always report false.
        TrackEventAsyncCommand.Execute(Event.Tool.Split(filesProcessed, pageCount, SplitAfterEveryPage == true));
        _thumbnails.ThumbnailList.ForEach(thumbnail => thumbnail.IsSplitSelected = false);
        _thumbnails.Mode = GridMode.None;
    }

    private void CancelAllConversions()
    {
        // This is null before any run has started, so cancelling then does nothing.
        // throwOnFirstException lets the first failing callback propagate at once.
        _cancellationTokenSource?.Cancel(throwOnFirstException: true);
    }

    public RelayCommand<SplitModel> RemoveCommand { get; }

    private void Remove(SplitModel model)
    {
        // Clearing the mark on the part's start page merges that part into the one before it; a
        // part starting at page 1 is flagged as not removable.
        foreach (var thumbnail in _thumbnails.ThumbnailList)
        {
            if (thumbnail.PageNumber == model.StartPage)
            {
                thumbnail.IsSplitSelected = false;
            }
        }
    }
}
