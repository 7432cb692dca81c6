using pdftron.PDF;
using Obvabex.Application.Services;
using Obvabex.Desktop.Tracking.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface IProtectionService
    {
        ISessionService SessionService { get; }
        INotificationService NotificationService { get; }
        IModalService ModalService { get; }

        /// <summary>
        /// Passwords are byte arrays, not strings, in every overload that takes one.
        /// </summary>
        bool Protect(PDFDoc document, byte[] password);
        bool Protect(string path, string outputPath, byte[] password);
        /// <summary>
        /// The document overload of Unprotect takes no password, but the path overload needs one.
        /// </summary>
        bool Unprotect(PDFDoc document);
        bool Unprotect(string path, string outputPath, byte[] password);
    }
}
