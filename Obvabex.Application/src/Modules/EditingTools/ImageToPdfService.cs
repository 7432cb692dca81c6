/*
 * Carries the image converter and the session, notification and modal services for the
 * image-to-PDF tool. All of them are set once in the constructor and read through the get-only
 * properties of IImageToPdfService.
 */
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ImageToPdfService : IImageToPdfService
    {
        public ImageToPdfService(IImageToPdfConverter imageToPdfConverter,
                                 ISessionService sessionService,
                                 INotificationService notificationService,
                                 IModalService modalService)
        {
            // The constructor takes the converter first, unlike the property order in the
            // interface; values are kept as passed.
            ImageToPdfConverter = imageToPdfConverter;
            SessionService = sessionService;
            NotificationService = notificationService;
            ModalService = modalService;
        }

        public IImageToPdfConverter ImageToPdfConverter { get; }

        public ISessionService SessionService { get; }

        public INotificationService NotificationService { get; }

        public IModalService ModalService { get; }
    }
}
