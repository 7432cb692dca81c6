/*
 * Requires an image-to-PDF implementation to expose an image converter plus the session,
 * notification and modal services, all read-only.
 */
using Obvabex.Application.Services;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface IImageToPdfService
    {
        ISessionService SessionService { get; }

        IImageToPdfConverter ImageToPdfConverter { get; }

        INotificationService NotificationService { get; }

        IModalService ModalService { get; }
    }
}
