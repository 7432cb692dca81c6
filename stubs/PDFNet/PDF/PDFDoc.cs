// Stands in for pdftron.PDF.PDFDoc, the PDF document. The document is held by PDFsharp
// (PdfSharp.Pdf.PdfDocument). PDFsharp writes a document only once, so every save (to a file, or to
// bytes for rendering, text search, page import and undo) reopens it from the bytes just written.
using System.Text;
using pdftron.SDF;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace pdftron.PDF;

public class PDFDoc : IDisposable
{
    public enum InsertFlag
    {
        e_none = 0
    }

    private readonly object _lock = new();
    private readonly string _fileName;
    private readonly List<WeakReference<Page>> _pages = new();
    private byte[] _source;
    private PdfDocument _doc;
    // The password the saved bytes are encrypted with; null saves without encryption.
    private string _password;
    private bool _modified;
    private int _version;
    private byte[] _bytes;
    private int _bytesVersion = -1;
    private UndoManager _undoManager;

    public PDFDoc()
    {
        PDFNet.EnsureInitialized();
        _fileName = string.Empty;
        _doc = new PdfDocument();
    }

    /// <summary>
    /// A file that needs a password to open stays locked until InitStdSecurityHandler is given it.
    /// Throws for a missing file or one that is no PDF.
    /// </summary>
    public PDFDoc(string path)
    {
        PDFNet.EnsureInitialized();
        _fileName = path;
        _source = File.ReadAllBytes(path);
        if (PdfReader.TestPdfFile(_source) == 0)
            throw new InvalidDataException($"Not a PDF file: {path}");
        _doc = TryOpen(_source, null);
    }

    public bool InitStdSecurityHandler(string password)
    {
        lock (_lock)
        {
            if (_doc != null)
                return true;
            _doc = TryOpen(_source, password ?? string.Empty);
            if (_doc == null)
                return false;
            // The document stays protected with the same password when it is saved again.
            _password = string.IsNullOrEmpty(password) ? null : password;
            return true;
        }
    }

    public bool InitStdSecurityHandler(byte[] password)
    {
        return InitStdSecurityHandler(Encoding.UTF8.GetString(password));
    }

    public void SetSecurityHandler(SecurityHandler handler)
    {
        lock (_lock)
        {
            Document();
            _password = string.IsNullOrEmpty(handler.UserPassword) ? null : handler.UserPassword;
            Changed();
        }
    }

    public void RemoveSecurity()
    {
        lock (_lock)
        {
            Document().SecurityHandler.SetEncryptionToNoneAndResetPasswords();
            _password = null;
            Changed();
        }
    }

    public void Save(string path, SDFDoc.SaveOptions options)
    {
        lock (_lock)
        {
            File.WriteAllBytes(path, GetBytes());
            _modified = false;
        }
    }

    public bool IsModified() => _modified;

    public string GetFileName() => _fileName;

    public int GetPageCount()
    {
        lock (_lock)
            return Document().PageCount;
    }

    public Page GetPage(int pageNumber)
    {
        lock (_lock)
        {
            var doc = Document();
            return pageNumber >= 1 && pageNumber <= doc.PageCount ? Wrap(doc.Pages[pageNumber - 1]) : null;
        }
    }

    public PageIterator GetPageIterator() => GetPageIterator(1);

    public PageIterator GetPageIterator(int pageNumber) => new PageIterator(this, pageNumber);

    /// <summary>
    /// The new page is not part of the document until PagePushBack or PageInsert adds it.
    /// </summary>
    public Page PageCreate(Rect mediaBox)
    {
        lock (_lock)
        {
            var page = new PdfPage(Document());
            page.MediaBox = new PdfRectangle(new PdfSharp.Drawing.XPoint(mediaBox.x1, mediaBox.y1),
                new PdfSharp.Drawing.XPoint(mediaBox.x2, mediaBox.y2));
            return Wrap(page);
        }
    }

    public void PagePushBack(Page page)
    {
        lock (_lock)
        {
            Document().Pages.Add(page.PdfPage);
            Changed();
        }
    }

    /// <summary>
    /// Inserts before the iterator's page; an iterator past the last page appends.
    /// </summary>
    public void PageInsert(PageIterator where, Page page)
    {
        lock (_lock)
        {
            var doc = Document();
            var index = where.GetPageNumber() - 1;
            if (index >= doc.PageCount)
                doc.Pages.Add(page.PdfPage);
            else
                doc.Pages.Insert(Math.Max(index, 0), page.PdfPage);
            Changed();
        }
    }

    public void PageRemove(PageIterator which)
    {
        lock (_lock)
        {
            Document().Pages.RemoveAt(which.GetPageNumber() - 1);
            Changed();
        }
    }

    /// <summary>
    /// Copies pages start..end (1-based, inclusive) of src before page insertBeforePage.
    /// </summary>
    public void InsertPages(int insertBeforePage, PDFDoc src, int startPage, int endPage, InsertFlag flag)
    {
        InsertPages(insertBeforePage, src, Enumerable.Range(startPage, Math.Max(endPage - startPage + 1, 0)));
    }

    public void InsertPages(int insertBeforePage, PDFDoc src, PageSet sourcePages, InsertFlag flag)
    {
        InsertPages(insertBeforePage, src, sourcePages.Pages);
    }

    private void InsertPages(int insertBeforePage, PDFDoc src, IEnumerable<int> pageNumbers)
    {
        var import = src.OpenForImport();
        lock (_lock)
        {
            var doc = Document();
            var index = Math.Clamp(insertBeforePage - 1, 0, doc.PageCount);
            foreach (var pageNumber in pageNumbers)
            {
                doc.Pages.Insert(index++, import.Pages[pageNumber - 1]);
            }
            Changed();
        }
    }

    public void Lock() => Monitor.Enter(_lock);

    public void Unlock() => Monitor.Exit(_lock);

    public UndoManager GetUndoManager()
    {
        lock (_lock)
            return _undoManager ??= new UndoManager(this);
    }

    public void Close() => Dispose();

    public void Dispose()
    {
        lock (_lock)
        {
            _doc?.Dispose();
            _doc = null;
            _source = null;
        }
    }

    /// <summary>
    /// The PDFsharp document; throws while the document is locked by a password or closed.
    /// </summary>
    internal PdfDocument Document()
    {
        return _doc ?? throw new InvalidOperationException("The document is closed or needs a password.");
    }

    /// <summary>
    /// The password that GetBytes' result is encrypted with, or null.
    /// </summary>
    internal string Password => _password;

    /// <summary>
    /// Marks the document changed, for IsModified and for the cached bytes.
    /// </summary>
    internal void Changed()
    {
        _modified = true;
        _version++;
    }

    /// <summary>
    /// The document as PDF file bytes (encrypted with Password when it has one).
    /// </summary>
    internal byte[] GetBytes()
    {
        lock (_lock)
        {
            if (_bytes != null && _bytesVersion == _version)
                return _bytes;
            // Unchanged since it was opened: the file's own bytes.
            if (_source != null && _version == 0)
                return _source;
            var doc = Document();
            if (_password != null)
            {
                doc.SecuritySettings.UserPassword = _password;
                doc.SecuritySettings.OwnerPassword = _password;
            }
            var pageIndexes = PageIndexes();
            using var stream = new MemoryStream();
            doc.Save(stream, false);
            var bytes = stream.ToArray();
            Reload(bytes, _password, pageIndexes);
            _bytes = bytes;
            _bytesVersion = _version;
            return bytes;
        }
    }

    /// <summary>
    /// Puts the document back to saved bytes (undo and redo).
    /// </summary>
    internal void Restore(byte[] bytes, string password)
    {
        lock (_lock)
        {
            _password = password;
            Reload(bytes, password, PageIndexes());
            Changed();
        }
    }

    internal int IndexOf(PdfPage page)
    {
        lock (_lock)
        {
            var doc = Document();
            for (var i = 0; i < doc.PageCount; i++)
            {
                if (ReferenceEquals(doc.Pages[i], page))
                    return i;
            }
            return -1;
        }
    }

    internal Page Wrap(PdfPage pdfPage)
    {
        lock (_lock)
        {
            foreach (var reference in _pages)
            {
                if (reference.TryGetTarget(out var known) && ReferenceEquals(known.PdfPage, pdfPage))
                    return known;
            }
            _pages.RemoveAll(r => !r.TryGetTarget(out _));
            var page = new Page(this, pdfPage);
            _pages.Add(new WeakReference<Page>(page));
            return page;
        }
    }

    private PdfDocument OpenForImport()
    {
        var bytes = GetBytes();
        return PdfReader.Open(new MemoryStream(bytes), _password, PdfDocumentOpenMode.Import);
    }

    /// <summary>
    /// Where each page stands, read before the document is written (PDFsharp allows no reading
    /// after that).
    /// </summary>
    private Dictionary<PdfPage, int> PageIndexes()
    {
        var pages = new Dictionary<PdfPage, int>(ReferenceEqualityComparer.Instance);
        for (var i = 0; _doc != null && i < _doc.PageCount; i++)
            pages[_doc.Pages[i]] = i;
        return pages;
    }

    /// <summary>
    /// Reopens from bytes and points every Page handed out at the same page of the reopened
    /// document.
    /// </summary>
    private void Reload(byte[] bytes, string password, Dictionary<PdfPage, int> oldPages)
    {
        _doc = TryOpen(bytes, password) ?? throw new InvalidOperationException("The saved document cannot be reopened.");
        foreach (var reference in _pages)
        {
            if (!reference.TryGetTarget(out var page))
                continue;
            if (oldPages.TryGetValue(page.PdfPage, out var index) && index < _doc.PageCount)
            {
                page.PdfPage = _doc.Pages[index];
            }
            else
            {
                // A page made by PageCreate and not yet added keeps its size in the new document.
                page.PdfPage = new PdfPage(_doc) { MediaBox = page.PdfPage.MediaBoxReadOnly };
            }
        }
    }

    /// <summary>
    /// Opens for changing; where PDFsharp asks the owner password for that, the pages are copied
    /// into a new document instead. Null when the password is missing or wrong.
    /// </summary>
    private static PdfDocument TryOpen(byte[] bytes, string password)
    {
        try
        {
            return password == null
                ? PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify)
                : PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Modify);
        }
        catch (PdfReaderException)
        {
        }
        try
        {
            var import = password == null
                ? PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Import)
                : PdfReader.Open(new MemoryStream(bytes), password, PdfDocumentOpenMode.Import);
            var copy = new PdfDocument();
            foreach (var page in import.Pages)
                copy.Pages.Add(page);
            return copy;
        }
        catch (PdfReaderException)
        {
            return null;
        }
    }
}
