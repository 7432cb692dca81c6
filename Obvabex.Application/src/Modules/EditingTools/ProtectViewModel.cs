/*
 * Drives the password-protection panel for either one open PDF or a batch of files, and the
 * constructor that is used picks which. The view writes typed passwords into ProtectionData, and
 * its UnsecurePassword is read when processing starts. For a single file, ProcessSingleFile either
 * protects the open PDFDoc in place or writes a protected copy, then shows a notification and
 * records a tracking event. In batch mode ProcessBatchFileAsync runs once per file and
 * BatchProcessed runs once at the end. Closing the tool switches validation off and clears the
 * stored passwords.
 */
using GalaSoft.MvvmLight;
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
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Obvabex.Application.Modules.EditingTools
{
    public class ProtectViewModel : EditingToolViewModelBase
    {
        private readonly IProtectionService _protectionService;
        /// <summary>
        /// Backing field for ProtectionData, which stays null until the first read, when the getter
        /// creates a new model.
        /// </summary>
        private ProtectionModel _protectionData;

        //Constructor
        public ProtectViewModel(IProtectionService protectionService, 
            ITrackingService trackingService, 
            IDocumentStorageService documentStorageService, 
            DocumentViewModel parent) : 
            base(SidePanelType.Lock, 
                protectionService.SessionService, 
                protectionService.NotificationService, 
                trackingService, 
                protectionService.ModalService, 
                documentStorageService, 
                parent)
        {
            // The two constructors differ only in the panel type (Lock or BatchLock) and the
            // parent type, and both take the session, notification and modal services from
            // protectionService.
            _protectionService = protectionService;
            OnPasswordChangeCommand = new RelayCommand<SecureString>(OnPasswordChange);
            OnReTypePasswordChangeCommand = new RelayCommand<SecureString>(OnReTypePasswordChange);
        }

        //Constructor - Batch Process
        public ProtectViewModel(IProtectionService protectionService,
            ITrackingService trackingService, 
            IDocumentStorageService documentStorageService, 
            BatchProcessViewModel parent) : 
            base(SidePanelType.BatchLock, 
                protectionService.SessionService,
                protectionService.NotificationService, 
                trackingService, 
                protectionService.ModalService, 
                documentStorageService, 
                parent)
        {
            _protectionService = protectionService;
            OnPasswordChangeCommand = new RelayCommand<SecureString>(OnPasswordChange);
            OnReTypePasswordChangeCommand = new RelayCommand<SecureString>(OnReTypePasswordChange);
        }

        public ProtectionModel ProtectionData
        {
            get => _protectionData ?? (_protectionData = new ProtectionModel());
            // Set raises change notification for ProtectionData, and if null is assigned, the
            // getter creates a fresh model on the next read.
            set => Set(() => ProtectionData, ref _protectionData, value);
        }

        //Commands
        public RelayCommand<SecureString> OnPasswordChangeCommand { get; }

        public RelayCommand<SecureString> OnReTypePasswordChangeCommand { get; }

        //Event-handler
        private void OnReTypePasswordChange(SecureString secureString)
        {
           
        }

        //Event-handler
        private void OnPasswordChange(SecureString secureString)
        {
            
        }

        //Override method
        protected override void DataLoading()
        {
            // Validation is switched on only when the tool loads its data, and CloseToolOrAskCes
            // switches it off again.
            ProtectionData.EnableValidation();
        }

        //Override method
        protected override void ProcessSingleFile(PDFDoc doc, object state)
        {
            // A null document does nothing, with no notification and no tracking event.
            if (doc != null)
            {
                // If InitStdSecurityHandler returns false for an empty password, the whole block
                // is skipped, again with no notification or tracking.
                if (doc.InitStdSecurityHandler(string.Empty))
                {
                    // The plain-text password is read once here and shared by both output
                    // branches.
                    var unsecurePassword = ProtectionData.UnsecurePassword;
                    var sourceFile = doc.GetFileName();
                    // The target path for the copy branch is built from the source file name with
                    // the "protected" tag.
                    var convertedFilePath = FileLocationSelector.GetConvertedFilePath(sourceFile, "protected");
                    bool protectFailed = false;

                    if (FileLocationSelector.OutputType == OutputType.Overwrite)
                    {
                        // Overwrite mode protects the in-memory document, and its success notice
                        // carries no path, unlike the copy branch below.
                        if (_protectionService.Protect(doc, unsecurePassword))
                        {
                            _protectionService.NotificationService.NotifyLockPDFSuccess(Parent,
                                Resource.FileProtectionSuccess_SingleFile);
                            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.SaveProtectedDoc));
                        }
                        else
                        {
                            protectFailed = true;
                            // A false result sets protectFailed and shows the same retype-password
                            // error in both branches.
                            _protectionService.NotificationService.NotifyError(Parent, Resource.NotificationHeader_Failed, Resource.RetypePassword);
                        }
                    }
                    else
                    {
                        // Only a DocumentViewModel parent is saved, and it is saved before the
                        // file-to-file call because that call reads sourceFile from disk rather
                        // than from doc.
                        if (Parent is DocumentViewModel vm)
                        {
                            vm.SaveFile();
                        }

                        // On success the notice includes convertedFilePath, telling the user where
                        // the protected copy was written.
                        if (_protectionService.Protect(sourceFile, convertedFilePath, unsecurePassword))
                        {
                            _protectionService.NotificationService.NotifyLockPDFSuccess(Parent,
                                Resource.FileProtectionSuccess_SingleFile,
                                convertedFilePath);
                        }
                        else
                        {
                            protectFailed = true;
                            _protectionService.NotificationService.NotifyError(Parent, Resource.NotificationHeader_Failed, Resource.RetypePassword);
                        }
                    }

                    // One tracking event is sent per run, carrying the output type as its integer
                    // enum value and whether Protect returned false.
                    TrackEventAsyncCommand.Execute(Event.Document.Protected("side-panel", (int)FileLocationSelector.OutputType, protectFailed));
                }
            }
        }

        //Override method
        protected override Task<ConversionState> ProcessBatchFileAsync(ConvertedDocument document, 
            object state, 
            CancellationToken cancellation)
        {
            // The same password from ProtectionData is applied to every file in the batch.
            var unsecurePassword = ProtectionData.UnsecurePassword;
            
            // The output path and name are set before protecting, so a document marked Failed
            // still has them filled in.
            document.ConvertedFilePath = FileLocationSelector.GetConvertedFilePath(document.SourceFilePath, "protected");
            document.ConvertedFileName = Path.GetFileName(document.ConvertedFilePath);
            // The size text is copied from the source rather than measured from the written file.
            document.ConvertedFileSizeText = document.SourceFileSizeText;
            
            if (_protectionService.Protect(document.SourceFilePath, document.ConvertedFilePath, unsecurePassword))
            {
                // Only ConvertedPdf entries carry an IsProtected flag, and other document types
                // just receive the Processed state.
                if (document is ConvertedPdf pdf)
                {
                    pdf.IsProtected = true;
                }

                // The work runs synchronously and its result is wrapped in an already completed
                // task.
                return Task.FromResult(ConversionState.Processed);
            }

            // On failure a generic reason is stored on the document for display, and Failed is
            // returned.
            document.FailureReason = Resource.BatchProtect_Failure_Generic;
            return Task.FromResult(ConversionState.Failed);
        }

        //Override method
        protected override void BatchProcessed(int processed,
            int failed,
            int duration,
            object state)
        {
            // Only overwrite mode asks for the recent files list to be reloaded, with false as the
            // message payload.
            if (FileLocationSelector.OutputType == OutputType.Overwrite)
            {
                MessengerInstance.Send(new MessengerNotification<bool>(false, MessengerEnum.ReloadRecentFiles));
            }

            // The last argument is true when any file failed: processed 4 and failed 1 gives true,
            // while failed 0 gives false.
            TrackEventAsyncCommand.Execute(Event.Tool.BatchProtected("side-panel", processed, duration, failed > 0));
        }

        protected override void CloseToolOrAskCes()
        {
            // Validation goes off before both SecureString values are cleared in place, the null
            // checks cover passwords the view never set, and the base close logic runs last.
            ProtectionData.DisableValidation();
            ProtectionData.Password?.Clear();
            ProtectionData.PasswordReTyped?.Clear();
            base.CloseToolOrAskCes();
        }
    }
}
