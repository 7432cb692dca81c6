/*
 * Adds and removes standard password security on PDF documents through PDFTron. The PDFDoc
 * overloads change only the in-memory document and turn any exception into false. The path
 * overloads open the file, call those overloads, and save to the output path with compatibility
 * options only on success.
 */
using System.IO;
using pdftron.PDF;
using pdftron.SDF;
using Obvabex.Application.Services;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ProtectionService : IProtectionService
    {
        public ProtectionService(ISessionService sessionService,
                                 INotificationService notificationService,
                                 IModalService modalService)
        {
            SessionService = sessionService;
            NotificationService = notificationService;
            ModalService = modalService;
        }

        public ISessionService SessionService { get; }

        public INotificationService NotificationService { get; }

        public IModalService ModalService { get; }

        public bool Protect(PDFDoc document, byte[] password)
        {
            try
            {
                // A fresh StdSecurityHandler carries the new user password. Nothing is written to
                // disk here, so callers holding an open PDFDoc must save it themselves.
                var securityHandler = new StdSecurityHandler();
                securityHandler.ChangeUserPassword(password);
                document.SetSecurityHandler(securityHandler);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Protect(string path, string outputPath, byte[] password)
        {
            // A missing source file returns false. Errors from opening or saving the file are
            // outside any try block and reach the caller.
            if (!File.Exists(path))
                return false;

            using var doc = new PDFDoc(path);
            if (Protect(doc, password))
            {
                doc.Save(outputPath, SDFDoc.SaveOptions.e_compatibility);
                return true;
            }
            return false;
        }

        public bool Unprotect(PDFDoc document)
        {
            try
            {
                document.RemoveSecurity();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Unprotect(string path, string outputPath, byte[] password)
        {
            if (!File.Exists(path))
                return false;

            using var doc = new PDFDoc(path);
            // InitStdSecurityHandler must accept the given password before security can be
            // removed; a wrong password returns false and no output file is written.
            if (doc.InitStdSecurityHandler(password))
            {
                if (Unprotect(doc))
                {
                    doc.Save(outputPath, SDFDoc.SaveOptions.e_compatibility);
                    return true;
                }
            }
            return false;
        }
    }
}
