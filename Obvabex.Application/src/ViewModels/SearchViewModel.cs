/*
 * Runs text search over the parent document's PDF viewer. Search starts a background worker that
 * walks the pages with the PDF text search, storing one Highlights per hit and counting hits.
 * Progress reports select the first hit once one exists. The next and previous commands cycle
 * through the stored hits, selecting each in the viewer and drawing translucent rounded Borders on
 * the viewer canvas over its quads. The search panel is an adorner on a toggle button. Toggling it
 * resets the results, and hiding it removes the overlays. Doc loaded and closed messages from the
 * parent set IsFileOpen, and the worker does nothing while it is false.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Helpers.Adorners;
using Obvabex.Application.Messenger;
using Obvabex.Application.Resources.Controls;
using Obvabex.Application.Views;
using ObvaBex.Desktop.Tracking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Rect = System.Windows.Rect;
using TextSearch = pdftron.PDF.TextSearch;

namespace Obvabex.Application.ViewModels
{
    public class SearchViewModel : ViewModelBase
    {
        private readonly DocumentViewModel _parent;
        private ToggleButton _searchPanelToggleButton;

        private readonly ILogger<SearchViewModel> _logger;
        private readonly ITrackingService _trackingService;

        /// <summary>
        /// The selection whose quads HighlightSelection draws. It is dropped only when
        /// ClearSearchSelection is called with deleteSelection true.
        /// </summary>
        private PDFViewWPF.Selection _currentSearchSelection;
        private bool _isSearchActive;
        private readonly BackgroundWorker _searchBackgroundWorker;
        /// <summary>
        /// Keeps the worker's event args so the loop can set Cancel when cancellation is requested.
        /// </summary>
        private DoWorkEventArgs _returnArgs;
        private TextSearch _textSearch;
        /// <summary>
        /// Filled by the worker in hit order. The 1-based CurrentCount maps to index CurrentCount -
        /// 1.
        /// </summary>
        private List<Highlights> _highlightsList;
        private int _currentCount;
        private string _currentSearchTerm;
        private bool _isFileOpen;

        /// <summary>
        /// Borders currently placed on the viewer canvas. ClearSearchSelection removes them from
        /// their canvas.
        /// </summary>
        private readonly List<Border> _onScreenSelection = new List<Border>();

        public RelayCommand<string> SearchCommand { get; }
        public RelayCommand NextSearchHitCommand { get; }
        public RelayCommand PreviousSearchHitCommand { get; }
        public RelayCommand ResetSearchButtonCommand { get; }

        private int CurrentPage { get; set; }
        public int CurrentCount
        {
            get => _currentCount;
            set
            {
                Set(ref _currentCount, value);
                // Re-running the HasSearchResult setter also rebuilds SearchResultText, so the "x
                // of y" label follows each step through the hits.
                HasSearchResult = _foundCount > -1;
            }
        }

        /// <summary>
        /// -1 means no search has run and 0 means a search ran without hits. HasSearchResult is
        /// true from 0 upward, and HasSearchResultEntries from 1 upward.
        /// </summary>
        private int _foundCount = -1;
        public int FoundCount
        {
            get => _foundCount;
            set
            {
                Set(ref _foundCount, value);
                HasSearchResult = FoundCount > -1;
                HasSearchResultEntries = FoundCount > 0;
            }
        }

        private bool _hasSearchResult = true;
        public bool HasSearchResult
        {
            get => _hasSearchResult;
            set
            {
                Set(ref _hasSearchResult, value);
                // CurrentCount 2 with FoundCount 5 gives "2 of 5". A FoundCount of 0 or -1 gives
                // "No result".
                SearchResultText = HasSearchResult && (FoundCount > 0) ? CurrentCount + " of " + FoundCount : "No result";
            }
        }

        private bool _hasSearchResultEntries = true;
        public bool HasSearchResultEntries
        {
            get => _hasSearchResultEntries;
            set => Set(ref _hasSearchResultEntries, value);
        }

        public string CurrentSearchTerm
        {
            get => _currentSearchTerm;
            set => Set(ref _currentSearchTerm, value);
        }

        private string _searchResultText = "";
        public string SearchResultText
        {
            get => _searchResultText;
            set => Set(ref _searchResultText, value);
        }

        public bool IsFileOpen
        {
            get => _isFileOpen;
            set => Set(ref _isFileOpen, value);
        }

        /// <summary>
        /// Read through the parent on every access, so it follows the parent's current viewer.
        /// </summary>
        public PDFViewWPF PDFViewControl => _parent.PDFViewControl;
        public SearchViewModel(DocumentViewModel parent, ILogger<SearchViewModel> logger, ITrackingService trackingService)
        {
            _parent = parent;
            _logger = logger;
            _trackingService = trackingService;

            SearchCommand = new RelayCommand<string>(Search);
            NextSearchHitCommand = new RelayCommand(SelectNextSearchHit);
            PreviousSearchHitCommand = new RelayCommand(SelectPreviousSearchHit);
            ResetSearchButtonCommand = new RelayCommand(ResetOrHideSearch);

            ToggleSearchPanelVisibilityCommand = new RelayCommand<ToggleButton>(ToggleSearchPanelVisibility);
            ToggleSearchPanelVisibilityFromCtrlFCommand = new RelayCommand<ToggleButton>(ToggleSearchPanelVisibilityFromCtrlF);

            MessengerInstance.Register<MessengerNotification<FileInfo>>(this, DocLoaded);
            MessengerInstance.Register<MessengerNotification>(this, DocClosed);

            // The worker runs StartSearch off the UI thread. Cancellation lets the loop stop
            // between pages, and progress events trigger selection of the first hit.
            _searchBackgroundWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true
            };
            _searchBackgroundWorker.DoWork += StartSearch;
            _searchBackgroundWorker.ProgressChanged += SearchProgressChanged;

            CurrentCount = 0;
            FoundCount = -1;
            _highlightsList = new List<Highlights>();
        }

        #region Public methods

        /// <summary>
        /// Subscribe and unsubscribe are meant to be paired per viewer; subscribing twice runs
        /// TextSearchFinished twice per event.
        /// </summary>
        public void SubscribeHandlers(ObvabexViewer pdfViewControl)
        {
            pdfViewControl.FindTextFinished += TextSearchFinished;
        }

        public void UnsubscribeHandlers(ObvabexViewer pdfViewControl)
        {
            pdfViewControl.FindTextFinished -= TextSearchFinished;
        }
        #endregion 

        #region Search

        /// <summary>
        /// With an empty term the panel is hidden; otherwise only the search is reset. So the first
        /// press clears the term and a second press hides the panel.
        /// </summary>
        private void ResetOrHideSearch()
        {
            if (string.IsNullOrEmpty(CurrentSearchTerm))
            {
                HideSearchPanel();
            }
            ResetSearch();
        }

        private void ResetSearch()
        {
            FoundCount = -1;
            CurrentCount = 0;
            CurrentSearchTerm = "";
            _isSearchActive = false;
            ClearSearchSelection(true);
        }

        private void DocLoaded(MessengerNotification<FileInfo> message)
        {
            if (message.Sender == _parent && message.Type == MessengerEnum.DocLoaded)
            {
                IsFileOpen = true;
            }
        }

        private void DocClosed(MessengerNotification message)
        {
            if (message.Sender == _parent && message.Type == MessengerEnum.DocClosed)
            {
                IsFileOpen = false;
                HideSearchPanel();
            }
        }

        private void Search(string searchInput)
        {
            // Repeating the same term, or entering anything while the worker is busy, steps to the
            // next existing hit instead of starting a new search.
            if (_searchBackgroundWorker.IsBusy || searchInput == CurrentSearchTerm)
            {
                SelectNextSearchHit();
                return;
            }

            if (string.IsNullOrWhiteSpace(searchInput))
            {
                ResetSearch();
                return;
            }

            ResetSearch();
            CurrentSearchTerm = searchInput;

            // The loop in StartSearch handles page-by-page results and checks cancellation between
            // Run calls, and the highlight flag fills the Highlights object on each hit. The
            // document is captured here on the calling thread.
            InformationForSearch arguments = new InformationForSearch(
                searchInput,
                TextSearch.SearchMode.e_page_stop
                 | TextSearch.SearchMode.e_highlight
                 | TextSearch.SearchMode.e_ambient_string
                ,
                PDFViewControl.CurrentDocument);

            _searchBackgroundWorker.RunWorkerAsync(arguments);
        }

        private void SelectNextSearchHit()
        {
            if (FoundCount > 0)
            {
                if (CurrentCount < FoundCount)
                {
                    // Wraps around. With FoundCount 3 and CurrentCount 3, the next hit is 1.
                    CurrentCount++;
                }
                else
                {
                    CurrentCount = 1;
                }

                // The list is filled by the worker, so this guard skips drawing when the index is
                // not yet filled.
                if (_highlightsList.Count >= CurrentCount)
                {
                    var hlt = _highlightsList[CurrentCount - 1];
                    Highlight(hlt, PDFViewControl);
                }
            }
        }

        private void SelectPreviousSearchHit()
        {
            if (FoundCount > 0)
            {
                if (CurrentCount > 1)
                {
                    CurrentCount--;
                }
                else
                {
                    // Wraps backwards. From hit 1, the previous hit is hit FoundCount.
                    CurrentCount = FoundCount;
                }

                if (_highlightsList.Count >= CurrentCount)
                {
                    var hlt = _highlightsList[CurrentCount - 1];
                    Highlight(hlt, PDFViewControl);
                }
            }
        }

        private void Highlight(Highlights hlt, PDFViewWPF pdfView)
        {
            // The document stays locked while the highlight is read, the page changes and the
            // selection is taken. That selection then drives the canvas overlay.
            pdfView.CurrentDocument.Lock();
            hlt.Begin(PDFViewControl.CurrentDocument);
            pdfView.SetCurrentPage(hlt.GetCurrentPageNumber());
            pdfView.Select(hlt);
            _currentSearchSelection = pdfView.GetSelection(hlt.GetCurrentPageNumber());
            HighlightSelection();
            pdfView.SetVScrollPos(pdfView.GetVScrollPos());
            pdfView.SetHScrollPos(pdfView.GetHScrollPos());
            pdfView.CurrentDocument.Unlock();
        }

        private void TextSearchFinished(PDFViewWPF viewer, bool found, PDFViewWPF.Selection selection)
        {
            // Acts only while a search is marked active, then clears the flag, so each active
            // search takes one viewer result.
            if (!_isSearchActive)
            {
                return;
            }
            _isSearchActive = false;
            _currentSearchSelection = selection;

            HighlightSelection();
        }

        #endregion

        #region Search panel 

        public RelayCommand<ToggleButton> ToggleSearchPanelVisibilityFromCtrlFCommand { get; }
        private void ToggleSearchPanelVisibilityFromCtrlF(ToggleButton toggleButton)
        {
            // The keyboard path flips the button itself. Negating a null IsChecked stays null, and
            // a null value then hides the panel below.
            toggleButton.IsChecked = !toggleButton.IsChecked;
            ToggleSearchPanelVisibility(toggleButton);
        }

        public RelayCommand<ToggleButton> ToggleSearchPanelVisibilityCommand { get; }
        private void ToggleSearchPanelVisibility(ToggleButton toggleButton)
        {
            // Remembered so HideSearchPanel can later find this button's adorners.
            _searchPanelToggleButton = toggleButton;
            var adornerLayer = AdornerLayer.GetAdornerLayer(toggleButton);
            if (adornerLayer == null)
            {
                // Without an adorner layer, nothing happens, including the reset below.
                return;
            }

            if (toggleButton.IsChecked.HasValue && toggleButton.IsChecked.Value)
            {
                var searchPanel = new SearchFloatingPanelView
                {
                    DataContext = this
                };
                var adorner = new ControlAdorner(toggleButton, typeof(SearchFloatingPanelView))
                {
                    Child = searchPanel,
                };
                // Focus loss hides the panel only when the mouse is not over it, so clicking
                // inside the panel keeps it open.
                adorner.LostFocus += (sender, args) =>
                {
                    if (!adorner.IsMouseOver)
                    {
                        HideSearchPanel();
                    }
                };
                adornerLayer.Add(adorner);
            }
            else
            {
                HideSearchPanel();
            }

            //The search panel has toggled so Cancel search if in progress
            if (_searchBackgroundWorker.IsBusy)
            {
                _searchBackgroundWorker.CancelAsync();
            }
            CurrentCount = 0;
            FoundCount = -1;
            _highlightsList = new List<Highlights>();
            CurrentSearchTerm = "";
        }

        private void HideSearchPanel()
        {
            if (_searchPanelToggleButton == null)
            {
                // Falls back to the main window's "SearchBtn" when the panel was never toggled,
                // for example when a doc closed message arrives first.
                _searchPanelToggleButton = System.Windows.Application.Current.MainWindow.FindChildByName<ToggleButton>("SearchBtn");
            }
            if (_searchPanelToggleButton == null)
            {
                return;
            }
            var adornerLayer = AdornerLayer.GetAdornerLayer(_searchPanelToggleButton);
            var adorners = adornerLayer?.GetAdorners(_searchPanelToggleButton);
            if (adorners == null)
            {
                return;
            }

            // Removes every adorner on the button, not only the search panel.
            foreach (var adorner in adorners)
            {
                adornerLayer.Remove(adorner);
            }
            ClearSearchSelection(true);
            _searchPanelToggleButton.IsChecked = false;
        }
        #endregion

        private void HighlightSelection()
        {
            // Old overlay boxes are removed, but the current selection is kept so it can be
            // redrawn.
            ClearSearchSelection();

            if (_currentSearchSelection == null)
            {
                return;
            }

            double[] hits = _currentSearchSelection.GetQuads();
            // Each quad takes eight doubles, the x and y of four corners. A remainder shorter than
            // eight is ignored.
            int count = hits.Length / 8;
            int searchHitPageNo = _currentSearchSelection.GetPageNum();

            // Nothing is drawn when the hit's page is not visible.
            if (!PDFViewControl.GetVisiblePages().Contains(searchHitPageNo))
            {
                return;
            }

            List<Rect> rects = new List<Rect>();
            for (int k = 0; k < count; ++k)
            {
                int q = k * 8;
                double x1 = hits[q + 0];
                double y1 = hits[q + 1];
                double x2 = hits[q + 2];
                double y2 = hits[q + 3];
                double x3 = hits[q + 4];
                double y3 = hits[q + 5];
                double x4 = hits[q + 6];
                double y4 = hits[q + 7];

                PDFViewControl.ConvPagePtToScreenPt(ref x1, ref y1, searchHitPageNo);
                PDFViewControl.ConvPagePtToScreenPt(ref x2, ref y2, searchHitPageNo);
                PDFViewControl.ConvPagePtToScreenPt(ref x3, ref y3, searchHitPageNo);
                PDFViewControl.ConvPagePtToScreenPt(ref x4, ref y4, searchHitPageNo);

                // The box is the axis-aligned bounds of the four converted corners. Corners
                // (10,20), (50,20), (50,32) and (10,32) give Rect(10, 20, 40, 12).
                double left = System.Math.Min(x1, System.Math.Min(x2, System.Math.Min(x3, x4)));
                double right = System.Math.Max(x1, System.Math.Max(x2, System.Math.Max(x3, x4)));

                double top = System.Math.Min(y1, System.Math.Min(y2, System.Math.Min(y3, y4)));
                double bottom = System.Math.Max(y1, System.Math.Max(y2, System.Math.Max(y3, y4)));

                rects.Add(new Rect(left, top, right - left, bottom - top));
            }

            var canvas = PDFViewControl.GetCanvas();

            foreach (var rect in rects)
            {
                // The box is padded by 3 on each side. The example rect becomes a 46 by 18 border
                // at left 7 and top 16, plus the scroll positions.
                int offset = 3;
                var searchHit = new Border()
                {
                    Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffd500"),
                    CornerRadius = new CornerRadius(4),
                    Opacity = 0.5,
                    Width = rect.Width + (offset * 2),
                    Height = rect.Height + (offset * 2)
                };

                double offsetX = PDFViewControl.GetHScrollPos();
                double offsetY = PDFViewControl.GetVScrollPos();

                // The viewer's scroll positions are added to the screen coordinates before placing
                // the border on the canvas. The top is shifted one more unit up.
                Canvas.SetLeft(searchHit, rect.Left + offsetX - offset);
                Canvas.SetTop(searchHit, rect.Top + offsetY - offset - 1);
                canvas.Children.Add(searchHit);
                _onScreenSelection.Add(searchHit);
            }
        }

        private void ClearSearchSelection(bool deleteSelection = false)
        {
            foreach (var selectionBorder in _onScreenSelection)
            {
                (selectionBorder.Parent as Canvas)?.Children.Remove(selectionBorder);
            }

            if (deleteSelection)
            {
                _currentSearchSelection = null;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It returns without a result when no file is open, and throws
        /// when the argument or its document is null.
        /// </summary>
        private void StartSearch(object sender, DoWorkEventArgs e)
        {
            if (!IsFileOpen)
            {
                return;
            }
            var info = e.Argument as InformationForSearch;
            if (info == null)
            {
                throw new System.Exception("Search: informationForSearch cannot be null.");
            }
            FoundCount = 0;
            CurrentPage = 0;
            CurrentCount = 0;
            _returnArgs = e;
            _highlightsList.Clear();
            var pdfdoc = info.Document;

            if (pdfdoc != null)
            {
                _textSearch = new TextSearch();
            }
            else
            {
                throw new System.Exception("Search: Document property cannot be null.");
            }
            var mode = info.Mode;
            // Searches from page 1 through the last page.
            _textSearch.Begin(pdfdoc, info.SearchString, (int)mode, 1, pdfdoc.GetPageCount());
            int pageNum = 0;
            var resultString = string.Empty;
            var ambientString = string.Empty;

            try
            {
                while (true)
                {
                    // Yields the rest of the time slice between iterations.
                    Thread.Sleep(0);
                    // Each iteration takes the lock once, and every branch releases it: before a
                    // cancel return, after a page or hit result, or after the loop ends.
                    pdfdoc.Lock();
                    if (_searchBackgroundWorker.CancellationPending)
                    {
                        pdfdoc.Unlock();
                        _returnArgs.Cancel = true;
                        return;
                    }
                    // A new Highlights is needed each time because a hit's object is kept in the
                    // list.
                    var hlts = new Highlights();
                    var result = _textSearch.Run(ref pageNum, ref resultString, ref ambientString, hlts);
                    CurrentPage = _textSearch.GetCurrentPage();
                    // The page number is reported, but SearchProgressChanged only looks at the
                    // counts.
                    _searchBackgroundWorker.ReportProgress(CurrentPage);

                    if (result == TextSearch.ResultCode.e_page)
                    {
                        pdfdoc.Unlock();
                    }
                    else if (result == TextSearch.ResultCode.e_found)
                    {
                        _highlightsList.Add(hlts);
                        FoundCount++;
                        pdfdoc.Unlock();
                    }
                    else
                    {
                        // Any other result code ends the loop.
                        break;
                    }
                }
                pdfdoc.Unlock();
            }
            catch (System.Exception)
            {
                // Errors during the loop release the lock and are logged at debug level only.
                pdfdoc.Unlock();
                _logger.LogDebug("Search: Text search exception happen.");
            }
        }

        private void SearchProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Selects the first hit as soon as one is known, but only while no hit has been chosen
            // yet. CurrentCount moves from 0 to 1.
            if (FoundCount > 0 && CurrentCount == 0)
            {
                SelectNextSearchHit();
            }
        }
    }

    /// <summary>
    /// The argument handed to RunWorkerAsync. Its read-only fields carry the term, the mode flags
    /// and the document captured on the calling thread.
    /// </summary>
    internal class InformationForSearch
    {
        public readonly string SearchString;
        public readonly TextSearch.SearchMode Mode;
        public readonly PDFDoc Document;
        public InformationForSearch(string searchString, TextSearch.SearchMode textSearchModes, PDFDoc document)
        {
            SearchString = searchString;
            Mode = textSearchModes;
            Document = document;
        }
    }
}
