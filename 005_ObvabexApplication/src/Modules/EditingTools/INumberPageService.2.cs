using Obvabex.Application.Services;
using Obvabex.Desktop.Tracking.POCO;
using Obvabex.Desktop.Tracking.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Holds only dependencies; no page-numbering operation is declared here.
    /// </summary>
    public interface INumberPageService
    {
        ISessionService SessionService { get; }
        INotificationService NotificationService { get; }
        IModalService ModalService { get; }
    }
}
