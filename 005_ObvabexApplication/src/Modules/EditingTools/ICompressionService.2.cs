using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Utils;
using Obvabex.Desktop.Tracking.POCO;
using Obvabex.Desktop.Tracking.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    /// <summary>
    /// Holds the services a compression tool needs. It declares no compression operation of its
    /// own.
    /// </summary>
    public interface ICompressionService
    {
        ISessionService SessionService { get; }
        Services.Conversion.IPdfConversionService PdfConversionService { get; }
        INotificationService NotificationService { get; }
        IModalService ModalService { get; }
    }
}
