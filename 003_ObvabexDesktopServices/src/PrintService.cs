using System;
using System.Collections.Generic;
using pdftron.PDF;

namespace Obvabex.Desktop.Services
{
    /// <summary>
    /// Prints a PDF file with PDFNet on the default printer: the selected pages when there are
    /// any, else the current page when one is given, else every page.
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

                using (var pages = new PageSet())
                {
                    if (selectedPages != null && selectedPages.Count > 0)
                    {
                        foreach (var page in selectedPages)
                        {
                            pages.AddPage(page);
                        }
                    }
                    else if (currentPage.HasValue)
                    {
                        pages.AddPage(currentPage.Value);
                    }
                    else
                    {
                        pages.AddRange(1, doc.GetPageCount(), PageSet.Filter.e_all);
                    }

                    try
                    {
                        // The job is named after the document as the user knows it.
                        pdftron.PDF.Print.StartPrintJob(doc, string.Empty, displayName, string.Empty, pages);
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
}
