/*
 * Supplies the merge tool with session, notification and modal services, fixed at construction and
 * exposed read-only; no merge logic lives in this class.
 */
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public class MergeService : IMergeService
    {
        public MergeService(ISessionService sessionService,
                            INotificationService notificationService,
                            IModalService modalService)
        {
            // Each argument is kept as passed, null included.
            SessionService = sessionService;
            NotificationService = notificationService;
            ModalService = modalService;
        }

        public ISessionService SessionService { get; }

        public INotificationService NotificationService { get; }

        public IModalService ModalService { get; }
    }
}
