/*
 * Image format, and whether to extract embedded images rather than render pages.
 */
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Application.Services.Conversion
{
    public class PdfToImageOptions
    {
        public ImageFormat Format { get; set; }
        public bool ExportImages { get; set; }
    }
}
