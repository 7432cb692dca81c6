using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.Conversion
{
    public interface IPdfToImageService
    {
        /// <summary>
        /// Converts PDF to Image files with default format.
        /// </summary>
        Task<ConversionResult> ConvertPdf(ConvertedPdf convertedPdf, CancellationToken cancellationToken);

        /// <summary>
        /// Converts PDF to Image files with a specific format.
        /// </summary>
        Task<ConversionResult> ConvertPdf(ConvertedPdf convertedPdf, PdfToImageOptions format, CancellationToken cancellationToken);

        /// <summary>
        /// Cancels all conversions together; a single call can be stopped through its own
        /// CancellationToken.
        /// </summary>
        void CancelAllConversions();
    }
}
