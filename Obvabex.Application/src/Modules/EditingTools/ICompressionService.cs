/*
 * Declares the four services a compression implementation must expose as read-only properties; it
 * has no operations of its own.
 */
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface ICompressionService
    {
        ISessionService SessionService { get; }

        IPdfConversionService PdfConversionService { get; }

        INotificationService NotificationService { get; }

        IModalService ModalService { get; }
    }
}
