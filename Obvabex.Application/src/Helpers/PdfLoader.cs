using pdftron.PDF;

namespace Obvabex.Application.Helpers;

public static class PdfLoader
{
    /// <summary>
    /// Opens the PDF at path; throws when it is missing or no PDF.
    /// </summary>
    public static PDFDoc Create(string path)
    {
        return new PDFDoc(path);
    }
}
