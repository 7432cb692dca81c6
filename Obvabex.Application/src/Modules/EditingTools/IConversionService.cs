/*
 * Lists the services a conversion implementation exposes as read-only properties: the four that
 * compression has plus the Office-to-PDF conversion service, and no methods.
 */
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion.Interfaces;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface IConversionService
    {
        ISessionService SessionService { get; }

        IPdfConversionService PdfConversionService { get; }

        INotificationService NotificationService { get; }

        IModalService ModalService { get; }

        IOfficeToPdfConversionService OfficeToPdfConversionService { get; }
    }
}
