using System.IO;
using pdftron.PDF;

namespace Obvabex.Application.Models
{
    /// <summary>
    /// A PDF file being opened or shown in a document tab.
    /// </summary>
    public class PdfDocumentModel
    {
        public PdfDocumentModel(string filePath, string fileName, string openSourceTrigger)
        {
            FilePath = filePath;
            FileName = fileName;
            OpenSourceTrigger = openSourceTrigger;
        }

        public string FilePath { get; set; }

        public string FileName { get; }

        public string OpenSourceTrigger { get; }

        /// <summary>
        /// Read from disk; throws when the file cannot be read.
        /// </summary>
        public int FileSize => (int)new System.IO.FileInfo(FilePath).Length;

        public PDFDoc Doc { get; set; }

        public bool IsProtected { get; set; }
    }
}
