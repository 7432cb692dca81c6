using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion.Interfaces;
using Obvabex.Application.Utils;
using Obvabex.Desktop.Tracking.POCO;
using Obvabex.Desktop.Tracking.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Holds the services for conversion in both directions: Office files to PDF, and PDF to other
    /// formats.
    /// </summary>
    public interface IConversionService
    {
        ISessionService SessionService { get; }
        IOfficeToPdfConversionService OfficeToPdfConversionService { get; }
        Services.Conversion.IPdfConversionService PdfConversionService { get; }
        INotificationService NotificationService { get; }
        IModalService ModalService { get; }
    }
}
