/*
 * Keeps the page grid of a DocumentViewModel in step with its ObvabexViewer. The list is rebuilt
 * from the document's page count whenever the viewer sets a document. Images arrive later through
 * OnThumbnailGenerated, after RefreshThumbnails asks for pages whose index the viewer lacks.
 * Messenger notifications from the parent refresh images or move the current-page mark. The
 * Insert, Extract and Split flags exclude each other and drive Mode and the side panel, which is
 * told when the selection changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Modules.GridView;
using Obvabex.Application.Resources.Controls;

namespace Obvabex.Application.ViewModels
{
    /// <summary>
    /// The page grid of one document: one ThumbnailItem per page, the selection, the grid mode, and
    /// the grid tool (split or extract) shown as its side panel.
    /// </summary>
    public class ThumbnailsViewModel : ViewModelBase
    {
        private readonly DocumentViewModel _parent;
        /// <summary>
        /// Replaced as a whole by PopulateEmptyThumbnails rather than changed in place, so the Set
        /// in the setter is what tells bindings about the new items.
        /// </summary>
        private List<ThumbnailItem> _thumbnailList = new List<ThumbnailItem>();
        private GridViewToolViewModelBase _sidePanel;
        private GridMode _mode;
        private GridViewOpenSource _gridViewOpenSource;
        private Size _gridViewItemSize = new Size(150, 200);
        private bool _isGridView;
        private bool _isInsertSelected;
        private bool _isExtractSelected;
        private bool _isSplitSelected;
        private ThumbnailItem _lastSelectedThumbnail;
        /// <summary>
        /// Set by SubscribeHandlers and cleared by UnsubscribeHandlers; while it is null, jumping
        /// and refreshing do nothing.
        /// </summary>
        private ObvabexViewer _viewer;

        public ThumbnailsViewModel(DocumentViewModel parent)
        {
            _parent = parent;
            // Both registrations filter on the sender being this view model's own document, so
            // messages meant for other open documents are ignored.
            MessengerInstance.Register<MessengerNotification>(this, NotificationReceived);
            MessengerInstance.Register<MessengerNotification<int>>(this, CurrentPageNumberChanged);
        }

        public DocumentViewModel Parent => _parent;

        public List<ThumbnailItem> ThumbnailList
        {
            get => _thumbnailList;
            private set => Set(ref _thumbnailList, value);
        }

        public IEnumerable<ThumbnailItem> SelectedThumbnails => ThumbnailList.Where(t => t.IsSelected);

        public GridMode Mode
        {
            get => _mode;
            set => Set(ref _mode, value);
        }

        public GridViewToolViewModelBase SidePanel
        {
            get => _sidePanel;
            set => Set(ref _sidePanel, value);
        }

        public Size GridViewItemSize
        {
            get => _gridViewItemSize;
            set => Set(ref _gridViewItemSize, value);
        }

        public GridViewOpenSource GridViewOpenSource
        {
            get => _gridViewOpenSource;
            set => Set(ref _gridViewOpenSource, value);
        }

        /// <summary>
        /// Closing the grid also closes its tool.
        /// </summary>
        public bool IsGridView
        {
            get => _isGridView;
            set
            {
                Set(ref _isGridView, value);
                // Clearing the three tool flags runs their setters, which remove an extract or
                // split side panel and reset Mode; turning Insert off does not change Mode.
                if (!value)
                {
                    IsInsertSelected = false;
                    IsExtractSelected = false;
                    IsSplitSelected = false;
                    GridViewOpenSource = GridViewOpenSource.None;
                }
            }
        }

        public bool IsInsertSelected
        {
            get => _isInsertSelected;
            set
            {
                // The result of Set is not checked here, so setting true again still clears the
                // other two flags and sets Mode to Insert; no side panel is made for Insert.
                Set(ref _isInsertSelected, value);
                if (value)
                {
                    IsExtractSelected = false;
                    IsSplitSelected = false;
                    Mode = GridMode.Insert;
                }
            }
        }

        public bool IsExtractSelected
        {
            get => _isExtractSelected;
            set
            {
                // Returning when the value is unchanged keeps an existing panel from being
                // replaced by a new one.
                if (!Set(ref _isExtractSelected, value))
                {
                    return;
                }

                if (value)
                {
                    // The other flags are cleared before Mode is set. Turning Split off resets
                    // Mode to None, so setting Mode first would end with None instead of Extract.
                    IsInsertSelected = false;
                    IsSplitSelected = false;
                    Mode = GridMode.Extract;
                    // A new ExtractViewModel is built each time, with this view model passed to
                    // it.
                    SidePanel = App.ServiceProvider.CreateInstance<ExtractViewModel>(this);
                }
                else if (SidePanel is ExtractViewModel)
                {
                    // The panel is cleared only if it is still the extract panel. When Split turns
                    // on, it clears Extract before installing its own panel, so this branch
                    // removes the old one.
                    SidePanel = null;
                    Mode = GridMode.None;
                }
            }
        }

        public bool IsSplitSelected
        {
            get => _isSplitSelected;
            set
            {
                if (!Set(ref _isSplitSelected, value))
                {
                    return;
                }

                if (value)
                {
                    IsInsertSelected = false;
                    IsExtractSelected = false;
                    Mode = GridMode.Split;
                    SidePanel = App.ServiceProvider.CreateInstance<SplitViewModel>(this);
                }
                else if (SidePanel is SplitViewModel)
                {
                    SidePanel = null;
                    Mode = GridMode.None;
                }
            }
        }

        public ThumbnailItem LastSelectedThumbnail
        {
            get => _lastSelectedThumbnail;
            set => Set(ref _lastSelectedThumbnail, value);
        }

        public void JumpToSelectedThumb(ThumbnailItem thumbnail)
        {
            _viewer?.SetCurrentPage(thumbnail.PageNumber);
        }

        /// <summary>
        /// Rebuilds one item per page of the open document; the selection starts empty.
        /// </summary>
        public void PopulateEmptyThumbnails()
        {
            // Old items are unhooked first, so they no longer notify this view model once dropped.
            ThumbnailList.ForEach(t => t.PropertyChanged -= Thumbnail_PropertyChanged);

            // Without a view control or document the count is 0, and Enumerable.Range yields an
            // empty list; a 3-page document gives items numbered 1, 2 and 3.
            var pageCount = _parent.PDFViewControl?.CurrentDocument?.GetPageCount() ?? 0;
            var thumbnails = Enumerable.Range(1, pageCount).Select(page => new ThumbnailItem { PageNumber = page }).ToList();
            thumbnails.ForEach(t => t.PropertyChanged += Thumbnail_PropertyChanged);

            ThumbnailList = thumbnails;
            LastSelectedThumbnail = null;
            SidePanel?.CompositionChanged();
            // The new items have no pictures yet, so every index is let go and asked for again.
            _viewer?.ClearVisibleThumbnails();
        }

        public void SubscribeHandlers(ObvabexViewer viewer)
        {
            _viewer = viewer;
            viewer.OnSetDoc += Viewer_OnSetDoc;
            viewer.ThumbnailsChanged += Viewer_ThumbnailsChanged;
            viewer.AnnotationsChanged += Viewer_AnnotationsChanged;
            viewer.OnThumbnailGenerated += Viewer_OnThumbnailGenerated;
        }

        public void UnsubscribeHandlers(ObvabexViewer viewer)
        {
            viewer.OnSetDoc -= Viewer_OnSetDoc;
            viewer.ThumbnailsChanged -= Viewer_ThumbnailsChanged;
            viewer.AnnotationsChanged -= Viewer_AnnotationsChanged;
            viewer.OnThumbnailGenerated -= Viewer_OnThumbnailGenerated;
            // The reference is cleared only if it is this viewer, so unsubscribing an old viewer
            // after a new one was subscribed keeps the new one.
            if (_viewer == viewer)
            {
                _viewer = null;
            }
        }

        private void Viewer_OnSetDoc(pdftron.PDF.PDFViewWPF viewer)
        {
            PopulateEmptyThumbnails();
        }

        /// <summary>
        /// The pages' images are out of date, so they are asked for again; the selection stays.
        /// </summary>
        private void Viewer_ThumbnailsChanged(object sender, RoutedEventArgs e)
        {
            RefreshThumbnails();
        }

        /// <summary>
        /// The viewer let go of the changed page's index, so that page's picture is asked for again.
        /// </summary>
        private void Viewer_AnnotationsChanged(object sender, AnnotationsChangedEventArgs e)
        {
            RefreshThumbnails();
        }

        private void Viewer_OnThumbnailGenerated(int pageNumber, byte[] thumb, int w, int h)
        {
            // An image for a page no longer in the list, such as after a rebuild to fewer pages,
            // is dropped.
            var thumbnail = ThumbnailList.FirstOrDefault(t => t.PageNumber == pageNumber);
            if (thumbnail != null)
            {
                // The buffer holds 32-bit BGRA rows of w*4 bytes, so a 150 by 200 image has a
                // 600-byte stride and needs 120,000 bytes; 96 DPI keeps one pixel per
                // device-independent unit.
                thumbnail.Picture = BitmapSource.Create(w, h, 96, 96, PixelFormats.Bgra32, null, thumb, w * 4);
            }
        }

        private void NotificationReceived(MessengerNotification notificationMessage)
        {
            if (notificationMessage.Sender == _parent && notificationMessage.Type == MessengerEnum.UpdateThumbnails)
            {
                RefreshThumbnails();
            }
        }

        /// <summary>
        /// Moves the current page's mark; no pictures are asked for.
        /// </summary>
        private void CurrentPageNumberChanged(MessengerNotification<int> notificationMessage)
        {
            if (notificationMessage.Sender == _parent && notificationMessage.Type == MessengerEnum.CurrentPageNumberChanged)
            {
                // Content carries the current page number; only the item with that number is
                // marked, and none is marked if it is out of range.
                ThumbnailList.ForEach(t => t.IsCurrentPage = t.PageNumber == notificationMessage.Content);
            }
        }

        /// <summary>
        /// Marks the current page's thumbnail and asks the viewer for each page's picture whose index
        /// it does not hold, recording the index so that each is asked for once.
        /// </summary>
        private void RefreshThumbnails()
        {
            if (_viewer == null)
            {
                return;
            }

            foreach (var thumbnail in ThumbnailList)
            {
                thumbnail.IsCurrentPage = thumbnail.PageNumber == _viewer.CurrentPageNumber;
                // The viewer's indexes are zero-based, so page 3 is index 2. The index is recorded
                // before the request, so a refresh while the request is pending does not ask
                // again.
                if (!_viewer.VisibleThumbnailIndexes.Contains(thumbnail.PageNumber - 1))
                {
                    _viewer.VisibleThumbnailIndexes.Add(thumbnail.PageNumber - 1);
                    _viewer.GetThumbAsync(thumbnail.PageNumber);
                }
            }
        }

        private void Thumbnail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // LastSelectedThumbnail follows only items that become selected; deselecting one
            // leaves it unchanged.
            if (e.PropertyName == nameof(ThumbnailItem.IsSelected) && sender is ThumbnailItem thumbnail && thumbnail.IsSelected)
            {
                LastSelectedThumbnail = thumbnail;
            }

            if (e.PropertyName is nameof(ThumbnailItem.IsSelected) or nameof(ThumbnailItem.IsSplitSelected))
            {
                SidePanel?.CompositionChanged();
            }
        }
    }
}
