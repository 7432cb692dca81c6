/*
 * Defines password protection for PDFs. Each Protect and Unprotect overload works either on an
 * open PDFDoc or on a source path and an output path, and reports success as a bool.
 */
using System.Security;

using pdftron.PDF;

using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public interface IProtectionService
    {
        ISessionService SessionService { get; }

        INotificationService NotificationService { get; }

        IModalService ModalService { get; }

        bool Protect(PDFDoc document, byte[] password);

        bool Protect(string path, string outputPath, byte[] password);

        bool Unprotect(PDFDoc document);

        bool Unprotect(string path, string outputPath, byte[] password);
    }
}
