/*
 * Drives a password prompt for an encrypted PDF. The entered password is tested against the
 * document's security handler, and the outcome is reported through the Close callback as a
 * ProtectData result: the confirming button with a copied password on success, or the secondary
 * button with no password on cancel.
 */
using System;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.SimpleChildWindow;
using ObvaBex.Desktop.Tracking;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Services;
using PdfDocumentModel = Obvabex.Application.Models.PdfDocumentModel;

namespace Obvabex.Application.ViewModels
{
    public class OpenProtectedFileViewModel : ContextViewModelBase
    {
        private UnprotectionModel _unprotectionData;

        public OpenProtectedFileViewModel(ISessionService sessionService, ITrackingService trackingService, IModalService modalService)
            : base(sessionService, trackingService, modalService)
        {
            OpenProtectedDocumentCommand = new RelayCommand(OpenProtectedDocument);
            CloseProtectedDocumentCommand = new RelayCommand(CloseProtectedDocument);
        }

        /// <summary>
        /// Must be assigned before either command runs, because both call Invoke on it directly.
        /// </summary>
        public Action<ProtectData> Close { get; set; }

        public PdfDocumentModel ProtectedPdfDoc { get; set; }

        public UnprotectionModel UnprotectionData
        {
            // Created on first read, so bindings never see null.
            get => _unprotectionData ??= new UnprotectionModel();
            set => Set(ref _unprotectionData, value);
        }

        public RelayCommand OpenProtectedDocumentCommand { get; }

        private void OpenProtectedDocument()
        {
            byte[] password = UnprotectionData.UnsecurePassword;

            // A missing document takes the same path as a wrong password.
            if (ProtectedPdfDoc?.Doc is { } && ProtectedPdfDoc.Doc.InitStdSecurityHandler(password))
            {
                var protectResult = new ProtectData
                {
                    CloseReason = CloseReason.ClosingButton,
                    SecuredPassword = UnprotectionData.Password.Copy()
                };

                // The copy is taken first, so the result keeps the password while the model's copy
                // is emptied.
                UnprotectionData.Password.Clear();

                Close.Invoke(protectResult);
            }
            else
            {
                // Leaves the prompt open and flags the error for the view.
                UnprotectionData.CodeTriggeredError = true;
            }
        }

        public RelayCommand CloseProtectedDocumentCommand { get; }

        private void CloseProtectedDocument()
        {
            // SecuredPassword stays null on cancel.
            Close.Invoke(new ProtectData
            {
                CloseReason = CloseReason.SecondaryButton
            });
        }
    }

    public class ProtectData
    {
        public CloseReason CloseReason { get; set; }
        public System.Security.SecureString SecuredPassword { get; set; }
    }
}
