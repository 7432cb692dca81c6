using System;
using System.IO;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace Obvabex.Desktop.Services.Office
{
    /// <summary>
    /// Provides functionality to convert a DOCX or DOC to a PDF.
    /// </summary>
    public class WordToPdfConverter
    {
        /// <summary>
        /// Converts a given Word document to its PDF equivalent.
        /// </summary>
        /// <param name="sourcePath">The path to the Word document.</param>
        /// <param name="outputFileName">The file name of the output PDF file.</param>
        /// <returns>true if the word document was successfully converted to PDF</returns>
        public static bool Convert(string sourcePath, string outputFileName)
        {
            Word.Application app = null;

            bool retval;

            Word.WdAlertLevel originalDisplayAlerts = 0;
            try
            {
                // Start a new instance of Word
                app = new Word.Application();
                // Save alert setting to restore later
                originalDisplayAlerts = app.DisplayAlerts;
                // Turn off alerts to avoid background prompts
                app.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;

                retval = Convert(app, sourcePath, outputFileName);
            }
            finally
            {
                if (app != null)
                {
                    app.DisplayAlerts = originalDisplayAlerts;
                    // Marked as saved so Quit does not prompt about changes to the Normal
                    // template.
                    app.NormalTemplate.Saved = true;
                    // Close the instance of Word
                    object saveChanges = Type.Missing;
                    // Missing keeps Word's defaults for all three Quit arguments. The cast picks
                    // the Quit method over the Application event of the same name.
                    object originalFormat = Type.Missing;
                    object routeDocument = Type.Missing;
                    ((Word._Application)app).Quit(ref saveChanges, ref originalFormat, ref routeDocument);
                    Marshal.ReleaseComObject(app);
                    app = null;
                }
            }

            // Set only by the inner Convert. If it throws, the exception reaches the caller once
            // Word has been shut down.
            return retval;
        }

        /// <summary>
        /// Opens a document with Word and then converts it directly to PDF without displaying any dialogs.
        /// </summary>
        /// <param name="app">A Word.Application instance on which to perform the conversion.</param>
        /// <param name="sourcePath">The path to the Word document.</param>
        /// <param name="outputFileName">The file name of the output PDF file.</param>
        private static bool Convert(Word.Application app, string sourcePath, string outputFileName)
        {
            // Stores the original file. The file is actually opened.
            Word.Document original = null;
            Word.Documents docs = null;

            bool firstTryResult;

            // Word's interop takes every optional argument by ref as object, hence the boxed
            // locals and Missing.
            try
            {
                docs = app.Documents;

                // Gets the fully qualified path - Word normally requires fully qualified paths
                object path = Path.GetFullPath(sourcePath);
                object readOnly = true;
                object addToRecentFiles = false;
                object isVisible = false;
                // A dummy password, so that password protected files fail to open instead of prompting.
                object password = "verynice123";
                object missingValue = Type.Missing;

                // Opens the input document. For parameter documentation, see https://msdn.microsoft.com/en-us/library/office/bb238158.aspx
                original = docs.Open(ref path, ref missingValue, ref readOnly, ref addToRecentFiles, ref password, ref missingValue, ref missingValue, ref missingValue
                    , ref missingValue, ref missingValue, ref missingValue, ref isVisible, ref missingValue, ref missingValue, ref missingValue, ref missingValue);
                firstTryResult = true;
            }
            catch (COMException)
            {
                firstTryResult = false;
            }
            finally
            {
                // The collection is released too, or Word can outlive Quit.
                if (docs != null)
                    Marshal.ReleaseComObject(docs);
            }

            if (firstTryResult)
            {
                try
                {
                    // Export arguments: PDF not opened afterwards, optimised for print, the whole
                    // document (the 1 and 1 page bounds do not apply), content without markup, no
                    // document properties, IRM kept, no bookmarks, no structure tags, text in
                    // missing fonts rendered as bitmaps, not PDF/A.
                    object missingValue = Type.Missing;

                    // Saves the document to the given output file path as PDF.
                    // Starting with Office 2010, the PDF format was a built-in option. Previously it was an add-on.
                    original.ExportAsFixedFormat(outputFileName
                        , Word.WdExportFormat.wdExportFormatPDF
                        , false
                        , Word.WdExportOptimizeFor.wdExportOptimizeForPrint
                        , Word.WdExportRange.wdExportAllDocument
                        , 1
                        , 1
                        , Word.WdExportItem.wdExportDocumentContent
                        , false
                        , true
                        , Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks
                        , false
                        , true
                        , false
                        , ref missingValue);

                    return true;
                }
                catch (COMException)
                {
                    // Only a COMException counts as a failed export.
                    return false;
                }
                finally
                {
                    // Closes the original file.
                    object sa = Word.WdSaveOptions.wdDoNotSaveChanges;
                    object OriginalFormat = Type.Missing;
                    object RouteDocument = Type.Missing;
                    // Closed with wdDoNotSaveChanges so the read-only document never prompts and
                    // is never written back.
                    original.Close(ref sa, ref OriginalFormat, ref RouteDocument);
                    Marshal.ReleaseComObject(original);
                    original = null;
                }
            }

            // The first attempt to open the file failed, thus no fallback is needed.
            return firstTryResult;
        }
    }
}
