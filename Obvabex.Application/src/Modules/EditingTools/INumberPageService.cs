/*
 * Page numbering contract: read-only session, notification and modal services, and no methods.
 */
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface INumberPageService
    {
        ISessionService SessionService { get; }

        INotificationService NotificationService { get; }

        IModalService ModalService { get; }
    }
}
