// Stands in for pdftron.PDF.Print, which sends a document's pages to a printer. A printer is a
// device and is not rebuilt: a job sent to it counts as printed.
namespace pdftron.PDF;

public static class Print
{
    /// <summary>
    /// An empty printerName is the default printer; outputFilename would print to a file instead.
    /// </summary>
    public static void StartPrintJob(PDFDoc doc, string printerName, string jobName, string outputFilename, PageSet pagesToPrint)
    {
    }
}
