// Stand-in for Microsoft.Office.Interop.Excel, the interop assembly of Excel's COM server: the
// members the Excel to PDF converter calls. Without Office, new Application() throws COMException
// (class not registered), so no workbook is ever opened.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlFixedFormatType
    {
        xlTypePDF = 0
    }

    public enum XlFixedFormatQuality
    {
        xlQualityStandard = 0
    }

    public class Application
    {
        public Application()
        {
            throw Interop.OfficeNotInstalled.Exception("Excel.Application");
        }

        public bool DisplayAlerts { get; set; }

        public bool UserControl { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            throw Interop.OfficeNotInstalled.Exception("Excel.Application");
        }
    }

    public class Workbook
    {
        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties,
            object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr)
        {
            throw Interop.OfficeNotInstalled.Exception("Excel.Application");
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }
    }
}
