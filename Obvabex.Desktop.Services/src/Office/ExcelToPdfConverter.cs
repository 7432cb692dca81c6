using System;
using System.IO;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;

namespace Obvabex.Desktop.Services.Office
{
    /// <summary>
    /// Provides functionality to convert an Excel workbook to a PDF.
    /// </summary>
    public class ExcelToPdfConverter
    {
        /// <summary>
        /// Converts a given Excel file to its PDF equivalent.
        /// </summary>
        /// <param name="sourcePath">The path to the Excel document.</param>
        /// <param name="outputFileName">The file name of the output PDF file.</param>
        /// <returns>true if the excel file was successfully converted to PDF</returns>
        public static bool Convert(string sourcePath, string outputFileName)
        {
            Excel.Application app = null;

            bool retval;

            // Used only once Excel has started. The finally block restores it only when app is not
            // null.
            bool originalDisplayAlerts = false;

            try
            {
                // Start a new instance of Excel
                app = new Excel.Application();
                // Save alert setting to restore later
                originalDisplayAlerts = app.DisplayAlerts;
                // Turn off alerts to avoid background prompts
                app.DisplayAlerts = false;

                // Set only here. If anything throws, the exception propagates once the finally
                // block has shut Excel down.
                retval = Convert(app, sourcePath, outputFileName);
            }
            finally
            {
                // Quit and ReleaseComObject run in finally so the Excel process does not linger
                // after a failed conversion.
                if (app != null)
                {
                    app.DisplayAlerts = originalDisplayAlerts;
                    // With UserControl false, Quit and the release are able to end the Excel
                    // instance.
                    app.UserControl = false;


                    // Close the instance of Excel
                    app.Quit();
                    Marshal.ReleaseComObject(app);
                    app = null;
                }
            }

            return retval;
        }

        /// <summary>
        /// Opens a document with Excel and then converts it directly to PDF without displaying any dialogs.
        /// </summary>
        /// <param name="app">An Excel.Application instance on which to perform the conversion.</param>
        /// <param name="sourcePath">The path to the Excel document.</param>
        /// <param name="outputFileName">The file name of the output PDF file.</param>
        private static bool Convert(Excel.Application app, string sourcePath, string outputFileName)
        {
            // Stores the original file. The file is actually opened.
            Excel.Workbook original = null;
            Excel.Workbooks workbooks = null;

            bool firstTryResult;

            // Open arguments: links not updated, read-only, read-only recommendation ignored, no
            // notify, not added to recent files.
            try
            {
                // Gets the fully qualified path - Excel normally requires fully qualified paths
                string path = Path.GetFullPath(sourcePath);
                // A dummy password, so that password protected files fail to open instead of prompting.
                const string password = "verynice123";

                // Opens the input document. For parameter documentation, see https://msdn.microsoft.com/en-us/library/office/bb178440.aspx
                workbooks = app.Workbooks;
                original = workbooks.Open(path, false, true, Type.Missing, password, Type.Missing, true, Type.Missing, Type.Missing, Type.Missing, false, Type.Missing, false, Type.Missing, Type.Missing);
                firstTryResult = true;
            }
            catch (COMException)
            {
                // Only a COMException counts as a failed open. Other exceptions go to the caller.
                firstTryResult = false;
            }
            finally
            {
                // The collection is released too, or Excel can outlive Quit.
                if (workbooks != null)
                    Marshal.ReleaseComObject(workbooks);
            }

            if (firstTryResult)
            {
                // Export arguments: standard quality, no document properties, print areas
                // honoured, PDF not opened afterwards.
                try
                {
                    // Saves the document to the given output file path as PDF.
                    original.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF
                        , outputFileName, Excel.XlFixedFormatQuality.xlQualityStandard,
                        false, false, Type.Missing, Type.Missing, false, Type.Missing);

                    return true;
                }
                catch (COMException)
                {
                    return false;
                }
                finally
                {
                    // Closes the original file.
                    original.Close(false, Type.Missing, Type.Missing);
                    // Closed without saving and released whether the export succeeded or failed.
                    Marshal.ReleaseComObject(original);
                    original = null;
                }
            }

            // The first attempt to open the file failed, thus no fallback is needed.
            return firstTryResult;
        }
    }
}
