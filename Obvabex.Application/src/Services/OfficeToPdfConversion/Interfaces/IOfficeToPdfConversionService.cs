/*
 * Converts a ConvertedOffice file to PDF asynchronously with a cancellation token. It can also
 * cancel all conversions and check whether Office is installed.
 */
using Obvabex.Application.Services.Conversion;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Services.OfficeToPdfConversion.Interfaces
{
    public interface IOfficeToPdfConversionService
    {
        Task<ConversionResult> ConvertOfficeToPdf(ConvertedOffice convertedOfficeToPdf, CancellationToken cancellationToken);
        void CancelAllConversions();
        bool CheckOfficeInstalled();
    }
}
