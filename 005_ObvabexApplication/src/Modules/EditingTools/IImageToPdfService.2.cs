using Obvabex.Application.Services;
using Obvabex.Desktop.Tracking.POCO;
using Obvabex.Desktop.Tracking.Services;
using Obvabex.Desktop.Extensions;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Desktop.Tracking.Helpers;
using Obvabex.Desktop.Tracking.Contracts;
using Obvabex.Application.Properties;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Holds the services for the image-to-PDF tool. Unlike the other tool bundles, it carries a
    /// converter rather than a conversion service.
    /// </summary>
    public interface IImageToPdfService
    {
        IImageToPdfConverter ImageToPdfConverter { get; }
        ISessionService SessionService { get; }
        INotificationService NotificationService { get; }
        IModalService ModalService { get; }
    }
}
