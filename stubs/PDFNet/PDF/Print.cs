// Stands in for pdftron.PDF.Print, which sends a document's pages to a printer. A printer is a
// device and is not rebuilt: each job is recorded (printer, job name, page numbers) and counts as
// printed.
namespace pdftron.PDF;

public static class Print
{
    public record Job(string PrinterName, string JobName, IReadOnlyList<int> Pages);

    private static readonly List<Job> Jobs = new();

    /// <summary>
    /// The jobs sent so far, oldest first.
    /// </summary>
    public static IReadOnlyList<Job> SentJobs
    {
        get
        {
            lock (Jobs)
                return Jobs.ToList();
        }
    }

    /// <summary>
    /// An empty printerName is the default printer; outputFilename would print to a file instead.
    /// </summary>
    public static void StartPrintJob(PDFDoc doc, string printerName, string jobName, string outputFilename, PageSet pagesToPrint)
    {
        var pageCount = doc.GetPageCount();
        var pages = pagesToPrint.Pages.Where(p => p >= 1 && p <= pageCount).ToList();
        lock (Jobs)
            Jobs.Add(new Job(string.IsNullOrEmpty(printerName) ? "Default" : printerName, jobName, pages));
    }
}
