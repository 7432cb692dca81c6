/*
 * Converts a ConvertedPdf asynchronously into a ConversionResult and takes a cancellation token. A
 * separate call cancels all conversions.
 */
using System.Threading.Tasks;
using System.Threading;

namespace Obvabex.Application.Services.Conversion
{
    public interface IPdfConversionService
    {
        Task<ConversionResult> ConvertPdf (ConvertedPdf convertedPdf, CancellationToken cancellationToken);

        void CancelAllConversions();
    }
}
