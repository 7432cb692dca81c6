// Stand-in for Microsoft.Office.Interop.PowerPoint, the interop assembly of PowerPoint's COM
// server: the members the PowerPoint to PDF converter calls. Without Office, new Application()
// throws COMException (class not registered), so no presentation is ever opened.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpAlertLevel
    {
        ppAlertsNone = 1,
        ppAlertsAll = 2
    }

    public enum PpFixedFormatType
    {
        ppFixedFormatTypePDF = 2
    }

    public enum PpFixedFormatIntent
    {
        ppFixedFormatIntentPrint = 2
    }

    public enum PpPrintHandoutOrder
    {
        ppPrintHandoutHorizontalFirst = 2
    }

    public enum PpPrintOutputType
    {
        ppPrintOutputSlides = 1
    }

    public enum PpPrintRangeType
    {
        ppPrintAll = 1
    }

    public class PrintRange
    {
    }

    public class Application
    {
        public Application()
        {
            throw Interop.OfficeNotInstalled.Exception("PowerPoint.Application");
        }

        public PpAlertLevel DisplayAlerts { get; set; }

        public Presentations Presentations { get; } = new Presentations();

        /// <summary>
        /// Quit and Presentation.Close do nothing in this stub, unlike PowerPoint, where they end
        /// the program and close the presentation.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Presentations
    {
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            throw Interop.OfficeNotInstalled.Exception("PowerPoint.Application");
        }
    }

    public class Presentation
    {
        public MsoTriState Saved { get; set; }

        public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent,
            MsoTriState FrameSlides, PpPrintHandoutOrder HandoutOrder, PpPrintOutputType OutputType,
            MsoTriState PrintHiddenSlides, PrintRange PrintRange, PpPrintRangeType RangeType, string SlideShowName,
            bool IncludeDocProperties, bool KeepIRMSettings, bool DocStructureTags, bool BitmapMissingFonts,
            bool UseISO19005_1, object ExternalExporter)
        {
            throw Interop.OfficeNotInstalled.Exception("PowerPoint.Application");
        }

        public void Close()
        {
        }
    }
}
