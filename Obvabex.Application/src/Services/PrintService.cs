using System.Windows.Controls;
using Obvabex.Desktop.Services;
using pdftron.PDF;

namespace Obvabex.Application.Services;

/// <summary>
/// Prints a PDF file with PDFNet after the print dialog: every page by default, the current page
/// when one is given, the selected pages when there are any, or a page range, on the chosen printer.
/// </summary>
public class PrintService : IPrintService
{
    public PrintResult Print(string fileName, string password, string displayName, int? currentPage, IList<int> selectedPages)
    {
        PDFDoc doc;
        try
        {
            doc = new PDFDoc(fileName);
        }
        catch (Exception)
        {
            return PrintResult.DocumentUnavailable;
        }

        using (doc)
        {
            // A missing or wrong password leaves the document closed.
            if (!doc.InitStdSecurityHandler(password ?? string.Empty))
            {
                return PrintResult.DocumentUnavailable;
            }

            int pageCount = doc.GetPageCount();
            var dialog = new PrintDialog
            {
                MinPage = 1,
                MaxPage = (uint)pageCount,
                PageRange = new PageRange(1, pageCount),
                UserPageRangeEnabled = true,
                CurrentPageEnabled = currentPage.HasValue,
                SelectedPagesEnabled = selectedPages != null && selectedPages.Count > 0
            };
            if (dialog.ShowDialog() != true)
            {
                return PrintResult.Canceled;
            }

            using (var pages = new PageSet())
            {
                switch (dialog.PageRangeSelection)
                {
                    case PageRangeSelection.SelectedPages:
                        foreach (var page in selectedPages)
                        {
                            pages.AddPage(page);
                        }
                        break;
                    case PageRangeSelection.CurrentPage:
                        pages.AddPage(currentPage.Value);
                        break;
                    case PageRangeSelection.UserPages:
                        pages.AddRange(dialog.PageRange.PageFrom, dialog.PageRange.PageTo, PageSet.Filter.e_all);
                        break;
                    default:
                        pages.AddRange(1, pageCount, PageSet.Filter.e_all);
                        break;
                }

                try
                {
                    // The job is named after the document as the user knows it.
                    pdftron.PDF.Print.StartPrintJob(doc, dialog.PrintQueue.FullName, displayName, string.Empty, pages);
                }
                catch (Exception)
                {
                    return PrintResult.PrinterUnavailable;
                }
            }
        }

        return PrintResult.Completed;
    }
}
