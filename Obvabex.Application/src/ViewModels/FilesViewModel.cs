/*
 * Shows the recent-files list and opens an entry in the parent MainViewModel's PDF viewer. The
 * list is filled from IRecentFilesService.GetRecent on a worker thread by Task.Run, then swapped
 * in under _lock. Three things trigger a refill: construction, a ReloadRecentFiles messenger
 * notification, and the filter command. A non-empty filter text narrows the fetched entries by
 * file name. Because refresh and filter both replace the whole collection, whichever call finishes
 * last decides what is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using AsyncAwaitBestPractices.MVVM;
using GalaSoft.MvvmLight.Command;
using Microsoft.Extensions.Logging;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using System.IO;
using System.Threading.Tasks;

namespace Obvabex.Application.ViewModels
{
    public class FilesViewModel : ContextViewModelBase
    {
        private readonly MainViewModel _parent;
        private readonly IRecentFilesService _recentFileService;
        private readonly IDocumentStorageService _documentStorageService;
        private readonly ILogger _logger;
        /// <summary>
        /// Count passed to every GetRecent call, so the filter only searches the entries returned
        /// for this count, never older ones.
        /// </summary>
        private const int MAX_FILES = 10;
        private ObservableCollection<RecentFile> _fileList = new();
        /// <summary>
        /// Shared by WPF's collection synchronization and by the Clear/AddRange blocks below; all
        /// writes to FileList must hold it.
        /// </summary>
        private readonly Object _lock = new ();

        public FilesViewModel(MainViewModel parent, ILogger<FilesViewModel> logger,
            IRecentFilesService recentFilesService, IDocumentStorageService documentStorageService,
            ISessionService sessionService, ITrackingService trackingService, IModalService modalService) : base(sessionService, trackingService, modalService)
        {
            _parent = parent;
            _recentFileService = recentFilesService;
            _documentStorageService = documentStorageService;
            _logger = logger;

            // Lets bindings observe FileList changes made on non-UI threads, provided those
            // changes lock the same _lock object.
            BindingOperations.EnableCollectionSynchronization(FileList, _lock);

            OpenFileCommand = new RelayCommand<RecentFile>(OpenFile);
            FilterCommand = new AsyncCommand<string>(Filter);

            // Receives every MessengerNotification<bool>; RecentFilesChanged filters by Type.
            MessengerInstance.Register<MessengerNotification<bool>>(this, RecentFilesChanged);
            // Fire-and-forget initial load; the constructor returns before the list is filled.
            _ = RefreshRecentFilesListAsync();
        }


        public ObservableCollection<RecentFile> FileList
        {
            get => _fileList;
            set => Set(ref _fileList, value);
        }

        private void RecentFilesChanged(MessengerNotification<bool> notificationMessage)
        {
            if (notificationMessage.Type == MessengerEnum.ReloadRecentFiles)
            {
                // The bool payload is passed through as forceReload.
                _ = RefreshRecentFilesListAsync(notificationMessage.Content);
            }
        }

        public AsyncCommand<string> FilterCommand { get; }
        
        /// <summary>
        /// A null or empty filter restores the unfiltered list; otherwise the match is
        /// case-insensitive on Filename, e.g. "rep" matches "Report.pdf".
        /// </summary>
        private async Task Filter(string filterInput)
        {
            if (string.IsNullOrEmpty(filterInput))
            {
                await RefreshRecentFilesListAsync();
            }
            else
            {
                // The service call runs on the thread pool; the Where filter is applied afterwards
                // to its result.
                var result = (await Task.Run(() => _recentFileService.GetRecent(MAX_FILES))).Where(w => w.Filename.ToLower().Contains(filterInput.ToLower()));
                lock (_lock)
                {
                    FileList.Clear();
                    FileList.AddRange(result);
                }
            }
        }

        public RelayCommand<RecentFile> OpenFileCommand { get; }

        private void OpenFile(RecentFile recentFile)
        {
            if (recentFile == null)
            {
                return;
            }
            string path = recentFile.Path;
            string filename = Path.GetFileName(path);
            // When the entry is the path GetWelcomeFilePath returns for true, the file is copied
            // first and the parameterless path is opened instead; filename still comes from the
            // original entry.
            if (path == _documentStorageService.GetWelcomeFilePath(true))
            {
                _documentStorageService.CopyWelcomeFile();
                path = _documentStorageService.GetWelcomeFilePath();
            }

            _parent.TryOpenPDF(path, filename, "recent-filelist");
        }

        /// <summary>
        /// Clear and AddRange run under the synchronization lock; a concurrent filter and refresh
        /// still race, so the one that finishes last fills the list.
        /// </summary>
        private async Task RefreshRecentFilesListAsync(bool forceReload = false)
        {
            // forceReload is handed to GetRecent unchanged; the default false is used for the
            // initial load and empty filters.
            var result = await Task.Run(() => _recentFileService.GetRecent(MAX_FILES, forceReload));
            lock (_lock)
            {
                FileList.Clear();
                FileList.AddRange(result);
            }
        }
    }
}
