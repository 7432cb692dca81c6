// Stand-in for Microsoft.Office.Interop.Word, the interop assembly of Word's COM server: the
// members the Word to PDF converter calls. Without Office, new Application() throws COMException
// (class not registered), so no document is ever opened.

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone = 0,
        wdAlertsAll = -1
    }

    public enum WdExportFormat
    {
        wdExportFormatPDF = 17
    }

    public enum WdExportOptimizeFor
    {
        wdExportOptimizeForPrint = 0
    }

    public enum WdExportRange
    {
        wdExportAllDocument = 0
    }

    public enum WdExportItem
    {
        wdExportDocumentContent = 0
    }

    public enum WdExportCreateBookmarks
    {
        wdExportCreateNoBookmarks = 0
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0
    }

    /// <summary>
    /// Word's interop declares Quit both as a method and as an event on Application, so casting to
    /// this interface reaches the method without ambiguity. In this stub, Application is a plain
    /// class, and its Quit and Document.Close do nothing.
    /// </summary>
    public interface _Application
    {
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class Application : _Application
    {
        public Application()
        {
            throw Interop.OfficeNotInstalled.Exception("Word.Application");
        }

        public WdAlertLevel DisplayAlerts { get; set; }

        public Template NormalTemplate { get; } = new Template();

        public Documents Documents { get; } = new Documents();

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }

    public class Template
    {
        public bool Saved { get; set; }
    }

    public class Documents
    {
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            throw Interop.OfficeNotInstalled.Exception("Word.Application");
        }
    }

    public class Document
    {
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item,
            bool IncludeDocProps, bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags,
            bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            throw Interop.OfficeNotInstalled.Exception("Word.Application");
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
        }
    }
}
