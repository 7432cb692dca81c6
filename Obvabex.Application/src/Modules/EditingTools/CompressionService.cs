/*
 * Bundles the services the compression tool depends on: session, PDF conversion, notification and
 * modal services, each exposed unchanged through a get-only property that ICompressionService
 * requires. The class has no behavior of its own.
 */
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion.Interfaces;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Application.Modules.EditingTools
{
    public class CompressionService : ICompressionService
    {
        public CompressionService(ISessionService sessionService,
                                  IPdfConversionService pdfConversionService,
                                  INotificationService notificationService,
                                  IModalService modalService)
        {
            // Arguments are stored as given, with no null checks, so a null dependency only shows
            // up when a caller uses that property.
            SessionService = sessionService;
            PdfConversionService = pdfConversionService;
            NotificationService = notificationService;
            ModalService = modalService;
        }

        public ISessionService SessionService { get; }

        public IPdfConversionService PdfConversionService { get; }

        public INotificationService NotificationService { get; }

        public IModalService ModalService { get; }
    }
}
