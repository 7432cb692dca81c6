// Stands in for pdftron.PDF.PDFViewWPF, the pdftron WPF viewer control. No renderer is rebuilt: the
// control lays out one sheet per page (PagePlaceholder) at the page's size and zoom, fills the sheets
// in view with the page pictures that PDFDraw renders, and keeps the document, current page, zoom,
// view modes, scroll position and search selection that the program reads and sets. Thumbnails
// are small PDFDraw pictures of single pages, drawn one at a time on request.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using pdftron.PDF.Controls;
using WpfRect = System.Windows.Rect;

namespace pdftron.PDF;

/// <summary>
/// Shows a document's pages one under another (or one page at a time) in a scroll viewer; page
/// points map to the canvas at <see cref="GetZoom"/> device-independent pixels per point.
/// </summary>
public class PDFViewWPF : ContentControl, IDisposable
{
    private const double PageGap = 10;
    private const double MaxRenderDpi = 300;

    public static readonly DependencyProperty CurrentDocumentProperty = DependencyProperty.Register(nameof(CurrentDocument), typeof(PDFDoc),
        typeof(PDFViewWPF), new PropertyMetadata(null, OnCurrentDocumentChanged));

    public static readonly DependencyProperty CurrentPageNumberProperty = DependencyProperty.Register(nameof(CurrentPageNumber), typeof(int),
        typeof(PDFViewWPF), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnCurrentPageNumberChanged));

    public static readonly DependencyProperty CurrentPagePresentationModeProperty = DependencyProperty.Register(nameof(CurrentPagePresentationMode),
        typeof(PagePresentationMode), typeof(PDFViewWPF),
        new PropertyMetadata(PagePresentationMode.e_single_continuous, (d, _) => ((PDFViewWPF)d).UpdatePageLayout()));

    private readonly ScrollViewer _scrollViewer;
    private readonly Canvas _canvas;
    private readonly List<Size> _pageSizes = [];
    private readonly List<WpfRect> _pageRects = [];
    private readonly List<PagePlaceholder> _placeholders = [];
    private double _zoom = 1;
    private PageViewMode? _fitMode = PageViewMode.e_fit_width;
    private bool _pageFromScroll;
    private bool _highlightFields;
    private Selection _selection;
    private readonly SemaphoreSlim _thumbGate = new(1);
    private int _thumbMaxSide;
    private int _thumbRequests;

    public delegate void OnSetDocHandler(PDFViewWPF viewer);

    /// <summary>
    /// thumb holds the picture's pixels in Bgra32, w by h.
    /// </summary>
    public delegate void OnThumbnailGeneratedEventHandler(int pageNumber, byte[] thumb, int w, int h);

    public delegate void FindTextFinishedHandler(PDFViewWPF viewer, bool found, Selection selection);

    public delegate void CurrentZoomChangedHandler(PDFViewWPF viewer);

    public PDFViewWPF()
    {
        _canvas = new Canvas { Background = Brushes.LightGray };
        _scrollViewer = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = Brushes.LightGray,
            Content = _canvas
        };
        _scrollViewer.ScrollChanged += OnScrollChanged;
        _scrollViewer.ScrollChanged += (_, _) => RenderVisiblePages();
        _scrollViewer.SizeChanged += (_, _) => Layout();
        Content = _scrollViewer;
    }

    /// <summary>
    /// Raised after a document is set on the viewer.
    /// </summary>
    public event OnSetDocHandler OnSetDoc;

    /// <summary>
    /// Raised when a text search run by the viewer ends. This stand-in runs no search of its own.
    /// </summary>
#pragma warning disable CS0067
    public event FindTextFinishedHandler FindTextFinished;
#pragma warning restore CS0067

    public event CurrentZoomChangedHandler CurrentZoomChanged;

    /// <summary>
    /// Raised on the UI thread with the picture that <see cref="GetThumbAsync"/> asked for.
    /// </summary>
    public event OnThumbnailGeneratedEventHandler OnThumbnailGenerated;

    public enum PageViewMode
    {
        e_fit_page,
        e_fit_width
    }

    public enum PagePresentationMode
    {
        e_single_page,
        e_single_continuous
    }

    /// <summary>
    /// Search options of the viewer's own text search; the program only names the type.
    /// </summary>
    [Flags]
    public enum SearchModes
    {
    }

    #region Properties

    public PDFDoc CurrentDocument
    {
        get => (PDFDoc)GetValue(CurrentDocumentProperty);
        set => SetValue(CurrentDocumentProperty, value);
    }

    /// <summary>
    /// The 1-based page shown; 0 while no document is set.
    /// </summary>
    public int CurrentPageNumber
    {
        get => (int)GetValue(CurrentPageNumberProperty);
        set => SetValue(CurrentPageNumberProperty, value);
    }

    public PagePresentationMode CurrentPagePresentationMode
    {
        get => (PagePresentationMode)GetValue(CurrentPagePresentationModeProperty);
        set => SetValue(CurrentPagePresentationModeProperty, value);
    }

    /// <summary>
    /// Device pixels per unit; a renderer would draw at this scale.
    /// </summary>
    public double PixelsPerUnitWidth { get; set; } = 1;

    #endregion

    #region Document

    private static void OnCurrentDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var viewer = (PDFViewWPF)d;
        viewer._selection = null;
        viewer.ReadPageSizes();
        viewer._pageFromScroll = true;
        viewer.SetCurrentValue(CurrentPageNumberProperty, viewer._pageSizes.Count > 0 ? 1 : 0);
        viewer._pageFromScroll = false;
        viewer.Layout();
        viewer._scrollViewer.ScrollToHome();
        if (e.NewValue != null)
        {
            viewer.OnSetDoc?.Invoke(viewer);
        }
    }

    /// <summary>
    /// Lets go of the document; a binding on <see cref="CurrentDocument"/> stays in place.
    /// </summary>
    public void CloseDoc()
    {
        SetCurrentValue(CurrentDocumentProperty, null);
    }

    public void DocLock(bool cancelThreads)
    {
        CurrentDocument?.Lock();
    }

    public void DocUnlock()
    {
        CurrentDocument?.Unlock();
    }

    public void SetHighlightFields(bool highlight)
    {
        // Form fields would be drawn highlighted; kept for a renderer.
        _highlightFields = highlight;
    }

    /// <summary>
    /// Thumbnail settings of the vendor's renderer; this stand-in keeps only the size of a
    /// thumbnail's larger side and caches nothing.
    /// </summary>
    public void SetupThumbnails(bool useEmbedded, bool generateAtRuntime, bool useDiskCache, int thumbMaxSideInPixels, long maxAbsoluteDiskCacheSize, double maxDiskCacheFraction)
    {
        _thumbMaxSide = thumbMaxSideInPixels;
    }

    /// <summary>
    /// Thumbnails asked for so far are not delivered.
    /// </summary>
    public void CancelAllThumbRequests()
    {
        _thumbRequests++;
    }

    /// <summary>
    /// Asks for a picture of the given 1-based page, its larger side as set by
    /// <see cref="SetupThumbnails"/>; <see cref="OnThumbnailGenerated"/> delivers it unless the
    /// requests were cancelled or the document changed meanwhile.
    /// </summary>
    public async void GetThumbAsync(int pageNumber)
    {
        var doc = CurrentDocument;
        var request = _thumbRequests;
        await _thumbGate.WaitAsync();
        try
        {
            if (doc == null || doc != CurrentDocument || request != _thumbRequests || pageNumber < 1 || pageNumber > doc.GetPageCount())
            {
                return;
            }

            var page = doc.GetPage(pageNumber);
            var dpi = 72.0 * _thumbMaxSide / Math.Max(page.GetPageWidth(), page.GetPageHeight());
            byte[] png;
            try
            {
                png = await Task.Run(() => RenderPage(doc, pageNumber, dpi));
            }
            catch (Exception)
            {
                // A page that cannot be drawn gets no thumbnail.
                return;
            }

            if (doc != CurrentDocument || request != _thumbRequests)
            {
                return;
            }

            var picture = new FormatConvertedBitmap(BitmapFrame.Create(new MemoryStream(png)), PixelFormats.Bgra32, null, 0);
            var pixels = new byte[picture.PixelWidth * picture.PixelHeight * 4];
            picture.CopyPixels(pixels, picture.PixelWidth * 4, 0);
            OnThumbnailGenerated?.Invoke(pageNumber, pixels, picture.PixelWidth, picture.PixelHeight);
        }
        finally
        {
            _thumbGate.Release();
        }
    }

    /// <summary>
    /// Called when the viewer's tab becomes the selected one: the layout is read again and the
    /// viewer takes the keyboard focus.
    /// </summary>
    public void Activate()
    {
        UpdatePageLayout();
        Focus();
    }

    /// <summary>
    /// Called when another tab is selected; pending thumbnails are still delivered, since their
    /// pages are not asked for again.
    /// </summary>
    public void Deactivate()
    {
    }

    /// <summary>
    /// Drops the page pictures and the selection; the document belongs to whoever set it.
    /// </summary>
    public void Dispose()
    {
        foreach (var placeholder in _placeholders)
        {
            _canvas.Children.Remove(placeholder);
        }

        _placeholders.Clear();
        _pageRects.Clear();
        _selection = null;
        GC.SuppressFinalize(this);
    }

    #endregion

    #region Layout and redraw

    /// <summary>
    /// Draws the pages again, e.g. after annotations or undo changed them.
    /// </summary>
    public void Update()
    {
        Layout();
    }

    public void Update(Annot annot, int pageNumber)
    {
        Update();
    }

    /// <summary>
    /// Reads the page count and sizes again, e.g. after pages were added or removed.
    /// </summary>
    public void UpdatePageLayout()
    {
        ReadPageSizes();
        if (CurrentPageNumber > _pageSizes.Count)
        {
            SetCurrentValue(CurrentPageNumberProperty, _pageSizes.Count);
        }

        Layout();
    }

    private void ReadPageSizes()
    {
        _pageSizes.Clear();
        var doc = CurrentDocument;
        if (doc == null)
        {
            return;
        }

        var count = doc.GetPageCount();
        for (var i = 1; i <= count; i++)
        {
            var page = doc.GetPage(i);
            _pageSizes.Add(new Size(page.GetPageWidth(), page.GetPageHeight()));
        }
    }

    private void Layout()
    {
        foreach (var placeholder in _placeholders)
        {
            _canvas.Children.Remove(placeholder);
        }

        _placeholders.Clear();
        _pageRects.Clear();
        var oldZoom = _zoom;
        if (_fitMode != null)
        {
            ApplyFit();
        }

        var single = CurrentPagePresentationMode == PagePresentationMode.e_single_page;
        var width = _pageSizes.Count == 0 ? 0 : _pageSizes.Max(s => s.Width) * _zoom + 2 * PageGap;
        width = Math.Max(width, _scrollViewer.ViewportWidth);
        var top = PageGap;
        for (var i = 0; i < _pageSizes.Count; i++)
        {
            if (single && i != CurrentPageNumber - 1)
            {
                _pageRects.Add(WpfRect.Empty);
                continue;
            }

            var size = new Size(_pageSizes[i].Width * _zoom, _pageSizes[i].Height * _zoom);
            var rect = new WpfRect(new Point((width - size.Width) / 2, top), size);
            _pageRects.Add(rect);
            top += size.Height + PageGap;

            var placeholder = new PagePlaceholder(i + 1) { Width = size.Width, Height = size.Height };
            Canvas.SetLeft(placeholder, rect.Left);
            Canvas.SetTop(placeholder, rect.Top);
            Panel.SetZIndex(placeholder, -1);
            _canvas.Children.Add(placeholder);
            _placeholders.Add(placeholder);
        }

        _canvas.Width = width;
        _canvas.Height = _pageSizes.Count == 0 ? 0 : top;
        RenderVisiblePages();
        if (_zoom != oldZoom)
        {
            CurrentZoomChanged?.Invoke(this);
        }
    }

    /// <summary>
    /// Draws the pages in view that have no picture at the present zoom, one at a time off the UI
    /// thread, with the document locked while a page is drawn.
    /// </summary>
    private async void RenderVisiblePages()
    {
        var doc = CurrentDocument;
        if (doc == null)
        {
            return;
        }

        var dpi = Math.Min(72 * _zoom * PixelsPerUnitWidth, MaxRenderDpi);
        foreach (var pageNumber in GetVisiblePages())
        {
            var placeholder = _placeholders.FirstOrDefault(p => p.PageNumber == pageNumber);
            if (placeholder == null || placeholder.IsRendering || placeholder.Picture != null)
            {
                continue;
            }

            placeholder.IsRendering = true;
            byte[] png;
            try
            {
                png = await Task.Run(() => RenderPage(doc, pageNumber, dpi));
            }
            catch (Exception)
            {
                // A page that cannot be drawn stays a blank sheet.
                continue;
            }

            if (doc != CurrentDocument || !_placeholders.Contains(placeholder))
            {
                return;
            }

            placeholder.Show(png);
        }
    }

    private static byte[] RenderPage(PDFDoc doc, int pageNumber, double dpi)
    {
        var path = Path.GetTempFileName();
        doc.Lock();
        try
        {
            using var draw = new PDFDraw(dpi);
            draw.Export(doc.GetPage(pageNumber), path, "PNG");
            return File.ReadAllBytes(path);
        }
        finally
        {
            doc.Unlock();
            File.Delete(path);
        }
    }

    #endregion

    #region Zoom and view mode

    public double GetZoom()
    {
        return _zoom;
    }

    /// <summary>
    /// Sets the zoom (1 = 100%) and leaves any fit mode, keeping the current page in view.
    /// </summary>
    public void SetZoom(double zoom)
    {
        if (zoom <= 0)
        {
            return;
        }

        _fitMode = null;
        ChangeZoom(zoom);
    }

    /// <summary>
    /// Fits the current page's width, or the whole page, into the view; the fit is kept when
    /// the view is resized until the zoom is set.
    /// </summary>
    public void SetPageViewMode(PageViewMode mode)
    {
        _fitMode = mode;
        Layout();
        ShowPage(CurrentPageNumber);
    }

    private void ApplyFit()
    {
        var page = CurrentPageNumber - 1;
        if (page < 0 || page >= _pageSizes.Count || _scrollViewer.ViewportWidth <= 0)
        {
            return;
        }

        var size = _pageSizes[page];
        var zoom = (_scrollViewer.ViewportWidth - 2 * PageGap) / size.Width;
        if (_fitMode == PageViewMode.e_fit_page)
        {
            zoom = Math.Min(zoom, (_scrollViewer.ViewportHeight - 2 * PageGap) / size.Height);
        }

        if (zoom > 0)
        {
            _zoom = zoom;
        }
    }

    private void ChangeZoom(double zoom)
    {
        var changed = zoom != _zoom;
        _zoom = zoom;
        Layout();
        ShowPage(CurrentPageNumber);
        if (changed)
        {
            CurrentZoomChanged?.Invoke(this);
        }
    }

    #endregion

    #region Pages

    public int GetPageCount()
    {
        return _pageSizes.Count;
    }

    public int GetCurrentPage()
    {
        return CurrentPageNumber;
    }

    /// <summary>
    /// Shows the given 1-based page; false when there is no such page.
    /// </summary>
    public bool SetCurrentPage(int pageNumber)
    {
        if (pageNumber < 1 || pageNumber > _pageSizes.Count)
        {
            return false;
        }

        if (pageNumber == CurrentPageNumber)
        {
            ShowPage(pageNumber);
        }
        else
        {
            SetCurrentValue(CurrentPageNumberProperty, pageNumber);
        }

        return true;
    }

    public bool GotoFirstPage()
    {
        return SetCurrentPage(1);
    }

    public bool GotoLastPage()
    {
        return SetCurrentPage(_pageSizes.Count);
    }

    public bool GotoNextPage()
    {
        return SetCurrentPage(CurrentPageNumber + 1);
    }

    public bool GotoPreviousPage()
    {
        return SetCurrentPage(CurrentPageNumber - 1);
    }

    private static void OnCurrentPageNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var viewer = (PDFViewWPF)d;
        if (viewer._pageFromScroll)
        {
            return;
        }

        if (viewer.CurrentPagePresentationMode == PagePresentationMode.e_single_page)
        {
            viewer.Layout();
        }

        viewer.ShowPage((int)e.NewValue);
    }

    private void ShowPage(int pageNumber)
    {
        if (pageNumber < 1 || pageNumber > _pageRects.Count || _pageRects[pageNumber - 1].IsEmpty)
        {
            return;
        }

        _scrollViewer.ScrollToVerticalOffset(_pageRects[pageNumber - 1].Top - PageGap);
    }

    /// <summary>
    /// In continuous mode the page that fills most of the view becomes the current page.
    /// </summary>
    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (CurrentPagePresentationMode == PagePresentationMode.e_single_page || _pageRects.Count == 0)
        {
            return;
        }

        var view = GetViewRect();
        var best = 0;
        var bestHeight = 0.0;
        for (var i = 0; i < _pageRects.Count; i++)
        {
            var visible = WpfRect.Intersect(_pageRects[i], view);
            if (!visible.IsEmpty && visible.Height > bestHeight)
            {
                best = i + 1;
                bestHeight = visible.Height;
            }
        }

        if (best > 0 && best != CurrentPageNumber)
        {
            _pageFromScroll = true;
            SetCurrentValue(CurrentPageNumberProperty, best);
            _pageFromScroll = false;
        }
    }

    /// <summary>
    /// The 1-based pages at least partly in view.
    /// </summary>
    public List<int> GetVisiblePages()
    {
        var view = GetViewRect();
        var pages = new List<int>();
        for (var i = 0; i < _pageRects.Count; i++)
        {
            if (!_pageRects[i].IsEmpty && _pageRects[i].IntersectsWith(view))
            {
                pages.Add(i + 1);
            }
        }

        return pages;
    }

    private WpfRect GetViewRect()
    {
        return new WpfRect(_scrollViewer.HorizontalOffset, _scrollViewer.VerticalOffset, _scrollViewer.ViewportWidth, _scrollViewer.ViewportHeight);
    }

    #endregion

    #region Scrolling and coordinates

    public double GetHScrollPos()
    {
        return _scrollViewer.HorizontalOffset;
    }

    public void SetHScrollPos(double position)
    {
        _scrollViewer.ScrollToHorizontalOffset(position);
    }

    public double GetVScrollPos()
    {
        return _scrollViewer.VerticalOffset;
    }

    public void SetVScrollPos(double position)
    {
        _scrollViewer.ScrollToVerticalOffset(position);
    }

    /// <summary>
    /// The canvas the pages lie on; callers may add their own marks to it in canvas coordinates.
    /// </summary>
    public Canvas GetCanvas()
    {
        return _canvas;
    }

    /// <summary>
    /// Turns a point on a page (PDF points, origin at the bottom left) into a point relative to
    /// the viewer's visible area.
    /// </summary>
    public void ConvPagePtToScreenPt(ref double x, ref double y, int pageNumber)
    {
        if (pageNumber < 1 || pageNumber > _pageRects.Count || _pageRects[pageNumber - 1].IsEmpty)
        {
            return;
        }

        var rect = _pageRects[pageNumber - 1];
        x = rect.Left + x * _zoom - _scrollViewer.HorizontalOffset;
        y = rect.Top + (_pageSizes[pageNumber - 1].Height - y) * _zoom - _scrollViewer.VerticalOffset;
    }

    /// <summary>
    /// The 1-based page under a point relative to the viewer, or -1 when no page is there.
    /// </summary>
    public int GetPageNumberFromScreenPt(double x, double y)
    {
        var point = new Point(x + _scrollViewer.HorizontalOffset, y + _scrollViewer.VerticalOffset);
        for (var i = 0; i < _pageRects.Count; i++)
        {
            if (_pageRects[i].Contains(point))
            {
                return i + 1;
            }
        }

        return -1;
    }

    #endregion

    #region Selection

    /// <summary>
    /// Selects the text areas of the highlights' current page.
    /// </summary>
    public void Select(Highlights highlights)
    {
        var quads = new List<double>();
        var pageNumber = highlights.GetCurrentPageNumber();
        while (highlights.HasNext() && highlights.GetCurrentPageNumber() == pageNumber)
        {
            quads.AddRange(highlights.GetCurrentQuads());
            highlights.Next();
        }

        _selection = new Selection(pageNumber, quads.ToArray());
    }

    /// <summary>
    /// The selected text areas on the given page (none when the selection is on another page).
    /// </summary>
    public Selection GetSelection(int pageNumber)
    {
        return _selection != null && _selection.GetPageNum() == pageNumber ? _selection : new Selection(pageNumber, []);
    }

    /// <summary>
    /// Text areas on one page: eight numbers (four corner points, PDF points) per area.
    /// </summary>
    public class Selection
    {
        private readonly int _pageNumber;
        private readonly double[] _quads;

        public Selection(int pageNumber, double[] quads)
        {
            _pageNumber = pageNumber;
            _quads = quads;
        }

        public double[] GetQuads()
        {
            return _quads;
        }

        public int GetPageNum()
        {
            return _pageNumber;
        }
    }

    #endregion
}
