using System;
using System.IO;
using System.Runtime.InteropServices;
using OfficeCore = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Obvabex.Desktop.Services.Office
{
    /// <summary>
    /// Provides functionality to convert a PPTX or PPT to a PDF.
    /// </summary>
    public class PowerPointToPdfConverter
    {
        /// <summary>
        /// Converts a given PowerPoint presentation file to its PDF equivalent.
        /// </summary>
        /// <param name="sourcePath">The path to the PowerPoint document.</param>
        /// <param name="outputFileName">The file name of the output PDF file.</param>
        /// <returns>true if the PowerPoint presentation was successfully converted to PDF</returns>
        public static bool Convert(string sourcePath, string outputFileName)
        {
            PowerPoint.Application app = null;

            bool retval;

            // A placeholder only. It is restored only if PowerPoint actually started.
            PowerPoint.PpAlertLevel originalDisplayAlerts = 0;
            try
            {
                // Start a new instance of PowerPoint
                app = new PowerPoint.Application();
                // Save alert setting to restore later
                originalDisplayAlerts = app.DisplayAlerts;
                // Turn off alerts to avoid background prompts
                app.DisplayAlerts = PowerPoint.PpAlertLevel.ppAlertsNone;

                retval = Convert(app, sourcePath, outputFileName);
            }
            finally
            {
                // Quit and release run in finally so the PowerPoint process does not linger after
                // a failure.
                if (app != null)
                {
                    app.DisplayAlerts = originalDisplayAlerts;
                    app.Quit();
                    Marshal.ReleaseComObject(app);
                    app = null;
                }
            }

            return retval;
        }

        /// <summary>
        /// Opens a presentation with PowerPoint and then converts it directly to PDF without displaying any dialogs.
        /// </summary>
        /// <param name="app">A PowerPoint.Application instance on which to perform the conversion.</param>
        /// <param name="sourcePath">The path to the PowerPoint presentation.</param>
        /// <param name="outputFileName">The file name of the output PDF file.</param>
        private static bool Convert(PowerPoint.Application app, string sourcePath, string outputFileName)
        {
            // Stores the original presentation. The presentation is actually opened.
            PowerPoint.Presentation original = null;
            PowerPoint.Presentations presentations = null;

            bool firstTryResult;

            // Opened read-only, not as untitled, and without a window, so nothing appears on
            // screen.
            try
            {
                // Gets the fully qualified path - PowerPoint normally requires fully qualified paths
                string path = Path.GetFullPath(sourcePath);
                // Opens the input presentation. For parameter documentation, see http://msdn.microsoft.com/zh-cn/library/microsoft.office.interop.powerpoint.presentations.open.aspx
                presentations = app.Presentations;
                original = presentations.Open(path, OfficeCore.MsoTriState.msoTrue, OfficeCore.MsoTriState.msoFalse, OfficeCore.MsoTriState.msoFalse);
                firstTryResult = true;
            }
            catch (COMException)
            {
                firstTryResult = false;
            }
            finally
            {
                // The collection is released too, or PowerPoint can outlive Quit.
                if (presentations != null)
                    Marshal.ReleaseComObject(presentations);
            }
            if (firstTryResult)
            {
                // Export arguments: print intent, no frame around slides, slides rather than
                // handouts, hidden slides excluded, the whole presentation, no document
                // properties, IRM settings kept, no structure tags, text in missing fonts rendered
                // as bitmaps, not PDF/A.
                try
                {
                    // Saves the presentation to the given output file path as PDF.
                    // See https://msdn.microsoft.com/de-DE/library/office/bb225775.aspx
                    original.ExportAsFixedFormat(outputFileName
                        , PowerPoint.PpFixedFormatType.ppFixedFormatTypePDF
                        , PowerPoint.PpFixedFormatIntent.ppFixedFormatIntentPrint
                        , Microsoft.Office.Core.MsoTriState.msoFalse
                        , PowerPoint.PpPrintHandoutOrder.ppPrintHandoutHorizontalFirst
                        , PowerPoint.PpPrintOutputType.ppPrintOutputSlides
                        , Microsoft.Office.Core.MsoTriState.msoFalse,
                        null,
                        PowerPoint.PpPrintRangeType.ppPrintAll, string.Empty, false, true, false, true, false, Type.Missing);

                    return true;
                }
                catch (COMException)
                {
                    // Only a COMException counts as a failed export. Other exceptions still pass
                    // through the finally block.
                    return false;
                }
                finally
                {
                    // Closes the original presentation.
                    original.Saved = OfficeCore.MsoTriState.msoTrue;
                    // Marking the presentation as saved first keeps Close from prompting, because
                    // Presentation.Close takes no save option.
                    original.Close();
                    Marshal.ReleaseComObject(original);
                    original = null;
                }
            }

            // The first attempt to open the presentation failed, thus no fallback is needed.
            return firstTryResult;
        }
    }
}
