/*
 * Removes password protection from either one open PDF or a batch of files, and the constructor
 * that is used picks the panel type. For a single file, the password in UnprotectionData must
 * first open the document's security handler. The code then either unprotects the open PDFDoc in
 * place or writes an unlocked copy, followed by a notification and a tracking event. In batch mode
 * ProcessBatchFileAsync handles each file by path, and BatchProcessed runs once when the batch
 * ends. Closing the tool switches validation off and clears the stored password.
 */
using GalaSoft.MvvmLight.Command;
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.ViewModels;
using Obvabex.Desktop.Services.Interfaces;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Modules.EditingTools
{
    public class UnprotectViewModel : EditingToolViewModelBase
    {
        /// <summary>
        /// Backing field that stays null until UnprotectionData is first read.
        /// </summary>
        private UnprotectionModel _unprotectionData;
        private readonly IProtectionService _protectionService;

        //Commands
        public RelayCommand<SecureString> OnPasswordChangeCommand { get; }

        //Constructor
        public UnprotectViewModel(IProtectionService protectionService, 
            ITrackingService trackingService,
            IDocumentStorageService documentStorageService, 
            DocumentViewModel parent) :
            base(SidePanelType.Unlock, 
                protectionService.SessionService,
                protectionService.NotificationService, 
                trackingService, 
                protectionService.ModalService, 
                documentStorageService, 
                parent)
        {
            // The two constructors differ only in the panel type (Unlock or BatchUnlock) and the
            // parent type.
            _protectionService = protectionService;
            OnPasswordChangeCommand = new RelayCommand<SecureString>(OnPasswordChange);
        }

        //Constructor - Batch Process
        public UnprotectViewModel(IProtectionService protectionService,
            ITrackingService trackingService, 
            IDocumentStorageService documentStorageService, 
            BatchProcessViewModel parent) : 
            base(SidePanelType.BatchUnlock, 
                protectionService.SessionService,
                protectionService.NotificationService, 
                trackingService, 
                protectionService.ModalService, 
                documentStorageService, 
                parent)
        {
            _protectionService = protectionService;
            OnPasswordChangeCommand = new RelayCommand<SecureString>(OnPasswordChange);
        }

        //Properties
        public UnprotectionModel UnprotectionData
        {
            get
            {
                // Creating the model lazily means callers never get null, even after null has been
                // assigned through the setter.
                if (_unprotectionData == null)
                {
                    _unprotectionData = new UnprotectionModel();
                }

                return _unprotectionData;
            }
            set
            {
                // Set raises property-changed for UnprotectionData when the value changes.
                Set<UnprotectionModel>(() => UnprotectionData, ref _unprotectionData, value);
            }
        }

        //Event-handler
        private void OnPasswordChange(SecureString secureString)
        {
           
        }

        protected override void DataLoading()
        {
            // Validation is switched on when the tool loads, and CloseToolOrAskCes switches it off
            // again.
            UnprotectionData.EnableValidation();
        }

        //Override method
        protected override void ProcessSingleFile(PDFDoc doc, object state)
        {
            // The user's password is passed to InitStdSecurityHandler, so a null document or a
            // password the handler rejects takes the else branch.
            var unsecurePassword = UnprotectionData.UnsecurePassword;
            if ((doc != null) && doc.InitStdSecurityHandler(unsecurePassword))
            {
                var sourceFile = doc.GetFileName();
                // The copy target uses the "unlocked" tag on the source file name.
                var convertedFilePath = FileLocationSelector.GetConvertedFilePath(sourceFile, "unlocked");
                bool unprotectFailed = false;

                if (FileLocationSelector.OutputType == OutputType.Overwrite)
                {
                    // Overwrite mode unprotects the open document object, and on success sends
                    // SaveAndReopenDoc with this view model as sender.
                    if (_protectionService.Unprotect(doc))
                    {
                        _protectionService.NotificationService.NotifyLockPDFSuccess(Parent,
                            Resource.FileProtectionRemovedParagraphSuccess_SingleFile);
                        MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.SaveAndReopenDoc));
                    }
                    else
                    {
                        unprotectFailed = true;
                        _protectionService.NotificationService.NotifyError(Parent, Resource.NotificationHeader_Failed, Resource.RetypePassword);
                    }
                }
                else
                {
                    // The open document is saved first, because the file-to-file call reads
                    // sourceFile from disk and takes the password again.
                    if (Parent is DocumentViewModel vm)
                    {
                        vm.SaveFile();
                    }

                    if (_protectionService.Unprotect(sourceFile, convertedFilePath, unsecurePassword))
                    {
                        _protectionService.NotificationService.NotifyLockPDFSuccess(Parent,
                            Resource.FileProtectionRemovedParagraphSuccess_SingleFile,
                            convertedFilePath);
                    }
                    else
                    {
                        // A false result from either branch sets unprotectFailed and shows the
                        // retype-password error.
                        unprotectFailed = true;
                        _protectionService.NotificationService.NotifyError(Parent, Resource.NotificationHeader_Failed, Resource.RetypePassword);
                    }
                }

                // A tracking event is recorded only when the security handler accepted the
                // password, and the else branch records none.
                TrackEventAsyncCommand.Execute(Event.Document.Unprotected("side-panel", (int)FileLocationSelector.OutputType, unprotectFailed));
            }
            else
            {
                // CodeTriggeredError is set on the model before the retype-password error is
                // shown, and no tracking event follows.
                UnprotectionData.CodeTriggeredError = true;
                _protectionService.NotificationService.NotifyError(Parent, Resource.NotificationHeader_Failed, 
                    Resource.RetypePassword);
            }
        }

        //Override method
        protected override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, 
            object state, 
            CancellationToken cancellationToken)
        {
            // The source is opened as a PDFDoc that is disposed when the method returns, while the
            // unprotect call itself works from file paths.
            using var doc = new PDFDoc(document.SourceFilePath);
            var unsecurePassword = UnprotectionData.UnsecurePassword;

            // Path, name and size text are filled before the call, so a failed entry still shows
            // them, and the size text is copied from the source.
            document.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(document.SourceFilePath, "unlocked");
            document.ConvertedFileName = Path.GetFileName(document.ConvertedFilePath);
            document.ConvertedFileSizeText = document.SourceFileSizeText;
            
            // No handler check happens here, so a wrong password surfaces as a false return and
            // the Failed state.
            if (_protectionService.Unprotect(document.SourceFilePath, document.ConvertedFilePath, unsecurePassword))
            {
                if (document is ConvertedPdf pdf)
                {
                    // Success clears IsProtected on PDF entries only.
                    pdf.IsProtected = false;
                }

                // The work runs synchronously, and both outcomes come back as already completed
                // tasks.
                return Task.FromResult(ConversionState.Processed);
            }

            document.FailureReason = Resource.BatchUnprotect_Failure_Generic;
            return Task.FromResult(ConversionState.Failed);
        }

        //Override method
        protected override void BatchProcessed(int processed, 
            int failed, 
            int duration,
            object state)
        {
            // Only overwrite mode triggers a reload of the recent files list.
            if (FileLocationSelector.OutputType == OutputType.Overwrite)
            {
                MessengerInstance.Send(new MessengerNotification<bool>(false, MessengerEnum.ReloadRecentFiles));
            }

            // Failure is reported when any file failed: processed 3 and failed 2 gives true.
            TrackEventAsyncCommand.Execute(Event.Tool.BatchUnprotected("side-panel", processed, duration, failed > 0));
        }

        protected override void CloseToolOrAskCes()
        {
            // Validation goes off, the single stored SecureString is cleared in place, and only
            // then does the base close logic run.
            UnprotectionData.DisableValidation();
            UnprotectionData.Password?.Clear();
            base.CloseToolOrAskCes();
        }
    }
}
