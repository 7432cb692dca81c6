using Obvabex.Application.Services;
using Obvabex.Desktop.Tracking.POCO;
using Obvabex.Desktop.Tracking.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Holds only dependencies; no merge operation is declared here.
    /// </summary>
    public interface IMergeService
    {
        ISessionService SessionService { get; }
        INotificationService NotificationService { get; }
        IModalService ModalService { get; }
    }
}
