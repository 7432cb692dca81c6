/*
 * Demands only read-only access to the session, notification and modal services for merging.
 */
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface IMergeService
    {
        ISessionService SessionService { get; }

        INotificationService NotificationService { get; }

        IModalService ModalService { get; }
    }
}
