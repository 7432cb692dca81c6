/*
 * Groups the five services the conversion tool uses, including the Office-to-PDF converter that
 * the compression service lacks, and hands each out through a get-only property that
 * IConversionService requires. Nothing here converts anything; callers reach that work through
 * these properties.
 */
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion.Interfaces;
using Obvabex.Desktop.Services.Interfaces;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ConversionService : IConversionService
    {
        public ConversionService(ISessionService sessionService,
                                 IPdfConversionService pdfConversionService,
                                 INotificationService notificationService,
                                 IModalService modalService,
                                 IOfficeToPdfConversionService officeToPdfConversionService)
        {
            // Arguments are stored as passed, without null checks. They cannot be replaced after
            // construction because the properties have no setters.
            SessionService = sessionService;
            PdfConversionService = pdfConversionService;
            NotificationService = notificationService;
            ModalService = modalService;
            OfficeToPdfConversionService = officeToPdfConversionService;
        }

        public ISessionService SessionService { get; }

        public IPdfConversionService PdfConversionService { get; }

        public INotificationService NotificationService { get; }

        public IModalService ModalService { get; }

        public IOfficeToPdfConversionService OfficeToPdfConversionService { get; }
    }
}
