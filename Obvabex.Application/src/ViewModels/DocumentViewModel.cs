/*
 * Runs one document tab, from loading a PDF to closing it. TryOpenPDF loads the file into the
 * pending NewDocumentToOpen model and checks whether it needs a password. OpenNewPdfDocument then
 * moves that model into CurrentOpenedDocument and CurrentDocument; it runs only from the
 * PDFViewControl setter, when the viewer control is assigned while a document is pending. The
 * viewer's OnSetDoc callback finishes the open by recording load time and sending DocLoaded.
 * Messenger notifications, tool selections and history events refresh the view, set IsDocChanged
 * and pick the right-side panel. Save, save-as, print and close all work on CurrentDocument, and
 * tracking is limited to documents other than the welcome file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using pdftron;
using pdftron.PDF;
using pdftron.PDF.Annots;
using pdftron.PDF.Controls;
using pdftron.SDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Modules.LightEditing;
using Obvabex.Application.Modules.Surveys;
using Obvabex.Application.Models;
using Obvabex.Application.Properties;
using Obvabex.Application.Resources.Controls;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using Obvabex.Desktop.Services;
using Obvabex.Translations;
using static pdftron.PDF.PDFViewWPF;
using FileInfo = Obvabex.Application.Messenger.FileInfo;
using PageOrientation = Obvabex.Desktop.Services.PageOrientation;

namespace Obvabex.Application.ViewModels
{
    /// <summary>
    /// Tab view model for one PDF: holds the pending and displayed documents, the viewer control,
    /// the right-side panel state and the commands bound by the tab's view.
    /// </summary>
    public class DocumentViewModel : TabViewModelBase
    {
        private readonly IDocumentStorageService _documentStorageService;

        private readonly IPrintService _printService;

        private readonly ILogger<DocumentViewModel> _logger;

        /// <summary>
        /// The document shown in the viewer; replaced in OpenNewPdfDocument and closed in ClosePDF.
        /// </summary>
        private PDFDoc _currentDocument;

        private int _currentPageNumber;

        /// <summary>
        /// Path of the displayed file, used by save, print and OpenInFolder; save-as moves it to
        /// the new path.
        /// </summary>
        private string _filePath;

        private bool _isCurrentDocumentProtected;

        private bool _isDocChanged;

        private bool _isFileOpen;

        private bool _isPreviewOpen;

        /// <summary>
        /// Created and started for each open in OpenNewPdfDocument and stopped in OnSetDoc, so it
        /// measures the time until the viewer reports the document set.
        /// </summary>
        private Stopwatch _openFileStopwatch;

        /// <summary>
        /// Open password kept as a SecureString; set by the password window or the protect panel
        /// and cleared on unprotect, and read by PrintFile only while the document is protected.
        /// </summary>
        private SecureString _password;

        private ViewModelBase _sidePanel;

        private ObvabexViewer _pdfViewControl;

        private bool _isGridViewOpen;

        /// <summary>
        /// Child view models are built by the service provider with this instance as an argument,
        /// so they can reach the document. Commands are wired here, and two messenger handlers are
        /// registered with this instance as recipient, which Dispose undoes.
        /// </summary>
        public DocumentViewModel(MainViewModel parent, ISessionService sessionService, ITrackingService trackingService, IDocumentStorageService documentStorageService, IModalService modalService, IPrintService printService, ILogger<DocumentViewModel> logger) 
            : base(parent, sessionService, trackingService, modalService)
        {
            _logger = logger;
            _documentStorageService = documentStorageService;
            _printService = printService;

            LightEditingToolbar = App.ServiceProvider.CreateInstance<LightEditingToolbarViewModel>(this);
            Thumbnails = App.ServiceProvider.CreateInstance<ThumbnailsViewModel>(this);
            Search = App.ServiceProvider.CreateInstance<SearchViewModel>(this);
            FloatingPanel = App.ServiceProvider.CreateInstance<FloatingPanelViewModel>(this);
            GridFloatingPanel = App.ServiceProvider.CreateInstance<GridFloatingPanelViewModel>(this);
            IconStyle = "TabButton.Document";

            // Only clears IsPreviewOpen; that setter restores continuous page mode and the editing
            // tool.
            ClosePreviewCommand = new RelayCommand(delegate
            {
                IsPreviewOpen = false;
            });
            SaveFileCommand = new RelayCommand<string>(SaveFile);
            SaveFileAsCommand = new RelayCommand<string>(SaveFileAs);
            PrintFileCommand = new RelayCommand<string>(PrintFile);
            SetRightSideBarCommand = new RelayCommand<SidePanelType>(SetRightSideBar);
            SetAnnotationAddedCommand = new RelayCommand(SetAnnotationAdded);
            SetDocumentChangedCommand = new RelayCommand(SetDocumentChanged);
            OpenInFolderCommand = new RelayCommand(delegate
            {
                _documentStorageService.OpenInFolder(_filePath);
            });
            // The can-execute predicates are queried again only when RaiseCanExecuteChanged runs,
            // which happens in HistoryChanged and after a successful save.
            UndoCommand = new RelayCommand(Undo, CanUndo);
            RedoCommand = new RelayCommand(Redo, CanRedo);
            HistoryChangedCommand = new RelayCommand<HistoryChangedEventArgs>(HistoryChanged);
            // The first registration takes plain MessengerNotification messages; the second takes
            // only notifications whose content is the page-numbering tuple of position, template
            // and start page.
            base.MessengerInstance.Register(this, delegate(MessengerNotification notificationMessage)
            {
                NotificationReceived(notificationMessage);
            });
            base.MessengerInstance.Register<MessengerNotification<(PageNumberPositionType Position, string Template, int FromPage)>>(this, delegate(MessengerNotification<(PageNumberPositionType Position, string Template, int FromPage)> notificationMessage)
            {
                DocumentPagesNumbered(notificationMessage);
            });
        }

        /// <summary>
        /// ClosePDF runs first, so the pending and current documents are closed and DocClosed is
        /// sent before this instance stops receiving messages.
        /// </summary>
        public void Dispose()
        {
            ClosePDF();
            MessengerInstance.Unregister(this);
        }

        /// <summary>
        /// The setter moves the search and thumbnail handlers from the old control to the new one.
        /// It then opens any document left pending by TryOpenPDF, which is how a file loaded before
        /// the viewer exists gets displayed.
        /// </summary>
        public ObvabexViewer PDFViewControl
        {
            get
            {
                return _pdfViewControl;
            }
            set
            {
                if (_pdfViewControl != null)
                {
                    UnsubscribeHandlers(_pdfViewControl);
                }
                _pdfViewControl = value;
                if (_pdfViewControl != null)
                {
                    SubscribeHandlers(_pdfViewControl);
                }
                if (NewDocumentToOpen != null)
                {
                    OpenNewPdfDocument();
                }
            }
        }

        private void SubscribeHandlers(ObvabexViewer pdfViewControl)
        {
            Search.SubscribeHandlers(pdfViewControl);
            Thumbnails.SubscribeHandlers(pdfViewControl);
        }

        private void UnsubscribeHandlers(ObvabexViewer pdfViewControl)
        {
            Search.UnsubscribeHandlers(pdfViewControl);
            Thumbnails.UnsubscribeHandlers(pdfViewControl);
        }

        public LightEditingToolbarViewModel LightEditingToolbar { get; set; }

        public ThumbnailsViewModel Thumbnails { get; }

        public SearchViewModel Search { get; }

        public FloatingPanelViewModel FloatingPanel { get; }

        public GridFloatingPanelViewModel GridFloatingPanel { get; }

        /// <summary>
        /// Right-side tool view model; null means no side panel is shown.
        /// </summary>
        public ViewModelBase SidePanel
        {
            get
            {
                return _sidePanel;
            }
            set
            {
                Set(ref _sidePanel, value, false, "SidePanel");
            }
        }

        public RelayCommand<SidePanelType> SetRightSideBarCommand { get; }

        public RelayCommand<string> SaveFileCommand { get; }

        public RelayCommand<string> SaveFileAsCommand { get; }

        public RelayCommand ClosePreviewCommand { get; }

        public RelayCommand OpenInFolderCommand { get; }

        public RelayCommand<string> PrintFileCommand { get; }

        public RelayCommand SetAnnotationAddedCommand { get; set; }

        public RelayCommand SetDocumentChangedCommand { get; set; }

        /// <summary>
        /// Starts true through its field initializer. IsThumbnailsPanelClosed is derived, so it is
        /// raised only when Set reports an actual change.
        /// </summary>
        public bool IsThumbnailsPanelOpen
        {
            get
            {
                return _isThumbnailsPanelOpen;
            }
            set
            {
                if (Set(ref _isThumbnailsPanelOpen, value, false, "IsThumbnailsPanelOpen"))
                {
                    RaisePropertyChanged("IsThumbnailsPanelClosed");
                }
            }
        }

        /// <summary>
        /// True only when both the thumbnail panel and the grid view are closed; with the panel
        /// closed but the grid open it is false.
        /// </summary>
        public bool IsThumbnailsPanelClosed => !_isThumbnailsPanelOpen && !_isGridViewOpen;

        public bool IsFileOpen
        {
            get
            {
                return _isFileOpen;
            }
            set
            {
                Set(ref _isFileOpen, value, false, "IsFileOpen");
            }
        }

        /// <summary>
        /// An opening request from anywhere other than the tools menu is tagged GridToggle, while a
        /// ToolsMenu tag set by SetRightSideBar is kept. Closing leaves the tag as it is. The value
        /// itself is applied only through the modal check in SetIsGridViewOpen.
        /// </summary>
        public bool IsGridViewOpen
        {
            get
            {
                return _isGridViewOpen;
            }
            set
            {
                if (value && Thumbnails.GridViewOpenSource != GridViewOpenSource.ToolsMenu)
                {
                    Thumbnails.GridViewOpenSource = GridViewOpenSource.GridToggle;
                }
                SetIsGridViewOpen(value);
            }
        }

        private void SetIsGridViewOpen(bool value)
        {
            // The modal service gets three callbacks. The condition is true only when a thumbnails
            // side panel exists and reports IsToolViewChanged. One continuation applies the
            // requested value, and the other runs the cancel path.
            ModalService.TryShowModalOrContinue(Parent.Parent, Modal.CloseSplit, null, null, (() => Thumbnails.SidePanel?.IsToolViewChanged ?? false), (() => ContinueSetGridViewOpen(value, false)), (() => ContinueSetGridViewOpen(false, true)));
        }

        /// <summary>
        /// On cancel the field is left alone and IsGridViewOpen is raised again, so a bound toggle
        /// that already flipped reads back the old value. Either way IsThumbnailsPanelClosed is
        /// refreshed, because it depends on the grid state.
        /// </summary>
        private void ContinueSetGridViewOpen(bool value, bool cancel)
        {
            if (cancel)
            {
                RaisePropertyChanged("IsGridViewOpen");
            }
            else
            {
                Set(ref _isGridViewOpen, value, "IsGridViewOpen");
                Thumbnails.IsGridView = value;
                // When the grid closes, the single view scrolls to the thumbnail that was last
                // selected in the grid, if one was.
                if (!value && Thumbnails.LastSelectedThumbnail != null)
                {
                    Thumbnails.JumpToSelectedThumb(Thumbnails.LastSelectedThumbnail);
                }
            }
            RaisePropertyChanged("IsThumbnailsPanelClosed");
        }

        /// <summary>
        /// The tab icon style follows the flag on every assignment, even when the value did not
        /// change.
        /// </summary>
        public bool IsCurrentDocumentProtected
        {
            get
            {
                return _isCurrentDocumentProtected;
            }
            set
            {
                Set(ref _isCurrentDocumentProtected, value, false, "IsCurrentDocumentProtected");
                IconStyle = (_isCurrentDocumentProtected ? "TabButton.Document.Protected" : "TabButton.Document");
            }
        }

        /// <summary>
        /// The getter adds a "*" while there are unsaved changes, so "report.pdf" is shown as
        /// "*report.pdf". The setter stores the bare name, and saves pass that bare _header.
        /// </summary>
        public override string Header
        {
            get
            {
                if (!IsDocChanged)
                {
                    return _header;
                }
                return "*" + _header;
            }
            set
            {
                Set(ref _header, value, false, "Header");
            }
        }

        /// <summary>
        /// Header is raised on every assignment so the "*" prefix appears or disappears together
        /// with this flag.
        /// </summary>
        public bool IsDocChanged
        {
            get
            {
                return _isDocChanged;
            }
            set
            {
                Set(ref _isDocChanged, value, false, "IsDocChanged");
                RaisePropertyChanged("Header");
            }
        }

        /// <summary>
        /// Preview on gives single-page mode and preview off gives continuous mode, and fit-page is
        /// applied in both cases. This needs PDFViewControl to be set already.
        /// </summary>
        public bool IsPreviewOpen
        {
            get
            {
                return _isPreviewOpen;
            }
            set
            {
                Set(ref _isPreviewOpen, value, false, "IsPreviewOpen");
                PagePresentationMode = (_isPreviewOpen ? PagePresentationMode.e_single_page : PagePresentationMode.e_single_continuous);
                PDFViewControl.SetPageViewMode(PageViewMode.e_fit_page);
                LightEditingToolbar.ResetToolOnPreview(value);
            }
        }

        public bool IsChangedDocDiscardedOrSaved { get; set; }

        public PdfDocumentModel CurrentOpenedDocument { get; set; }

        /// <summary>
        /// Pending model set by TryOpenPDFInternal. It is cleared when OpenNewPdfDocument displays
        /// it, or when ClosePDF closes its document.
        /// </summary>
        public PdfDocumentModel NewDocumentToOpen { get; set; }

        /// <summary>
        /// False for the welcome file; it gates the open, save, print and page-numbering events and
        /// the processed-documents counter.
        /// </summary>
        public bool IsCurrentDocumentTracked { get; private set; }

        public PDFDoc CurrentDocument
        {
            get
            {
                return _currentDocument;
            }
            set
            {
                Set(ref _currentDocument, value, false, "CurrentDocument");
            }
        }

        /// <summary>
        /// CurrentPageNumberChanged is broadcast on every assignment, including one that leaves the
        /// value unchanged.
        /// </summary>
        public int CurrentPageNumber
        {
            get
            {
                return _currentPageNumber;
            }
            set
            {
                Set(ref _currentPageNumber, value, false, "CurrentPageNumber");
                CurrentPageNumberChanged();
            }
        }

        /// <summary>
        /// Reads the rotation from the viewer's document and current page, not from
        /// CurrentDocument. A rotation of 0 or 180 gives Portrait, and any other rotation, such as
        /// 90, gives Landscape.
        /// </summary>
        public PageOrientation CurrentPageOrientation
        {
            get
            {
                if (PDFViewControl.CurrentDocument.GetPage(PDFViewControl.CurrentPageNumber).GetRotation() != Page.Rotate.e_0 && PDFViewControl.CurrentDocument.GetPage(PDFViewControl.CurrentPageNumber).GetRotation() != Page.Rotate.e_180)
                {
                    return PageOrientation.Landscape;
                }
                return PageOrientation.Portrait;
            }
        }

        /// <summary>
        /// Continuous mode is the default, matching IsPreviewOpen being false at start.
        /// </summary>
        private PagePresentationMode _pagePresentationMode = PagePresentationMode.e_single_continuous;
        private bool _isThumbnailsPanelOpen = true;

        public PagePresentationMode PagePresentationMode
        {
            get
            {
                return _pagePresentationMode;
            }
            set
            {
                Set(ref _pagePresentationMode, value, false, "PagePresentationMode");
            }
        }

        /// <summary>
        /// Hands the toolbar's current tool and the tracking command to TrackingManager; no
        /// welcome-file check is made in this method.
        /// </summary>
        private void SetAnnotationAdded()
        {
            TrackingManager.TrackAnnotationEvent(LightEditingToolbar.CurrentTool, TrackEventAsyncCommand);
        }

        private void SetDocumentChanged()
        {
            IsDocChanged = true;
        }

        /// <summary>
        /// Split, Insert and Extract do not use SidePanel; they open the grid view tagged ToolsMenu
        /// and set the matching selection flag on Thumbnails. For the other types a new panel is
        /// created only when the request differs from what is shown. Asking for the type already
        /// open, or for Ces while a Ces panel is open, changes nothing. Any unlisted type, such as
        /// Nothing, clears the panel.
        /// </summary>
        private void SetRightSideBar(SidePanelType sidePanelType)
        {
            if (sidePanelType == SidePanelType.Split || sidePanelType == SidePanelType.Insert || sidePanelType == SidePanelType.Extract)
            {
                // Set before IsGridViewOpen so its setter keeps ToolsMenu instead of tagging the
                // request GridToggle.
                Thumbnails.GridViewOpenSource = GridViewOpenSource.ToolsMenu;
                IsGridViewOpen = true;
                if (sidePanelType == SidePanelType.Insert)
                {
                    Thumbnails.IsInsertSelected = true;
                }
                if (sidePanelType == SidePanelType.Extract)
                {
                    Thumbnails.IsExtractSelected = true;
                }
                if (sidePanelType == SidePanelType.Split)
                {
                    Thumbnails.IsSplitSelected = true;
                }
            }
            else
            {
                EditingToolViewModelBase sidePanel = SidePanel as EditingToolViewModelBase;
                if (sidePanel == null || sidePanelType != sidePanel.Type)
                {
                    if (!(SidePanel is CesViewModel) || sidePanelType != SidePanelType.Ces)
                    {
                        switch (sidePanelType)
                        {
                        case SidePanelType.Compress:
                            SidePanel = App.ServiceProvider.CreateInstance<CompressViewModel>(this);
                            break;
                        case SidePanelType.Convert:
                            SidePanel = App.ServiceProvider.CreateInstance<PdfToOfficeViewModel>(this);
                            break;
                        case SidePanelType.PdfToImage:
                            SidePanel = App.ServiceProvider.CreateInstance<PdfToImageViewModel>(this);
                            break;
                        case SidePanelType.Lock:
                            SidePanel = App.ServiceProvider.CreateInstance<ProtectViewModel>(this);
                            break;
                        case SidePanelType.Unlock:
                            SidePanel = App.ServiceProvider.CreateInstance<UnprotectViewModel>(this);
                            break;
                        case SidePanelType.NumberPage:
                            SidePanel = App.ServiceProvider.CreateInstance<NumberPagesViewModel>(this);
                            break;
                        case SidePanelType.Ces:
                            // The survey panel is given the type of the editing panel it replaces,
                            // or Nothing when none was open. For example, with Compress open it
                            // gets Compress. It also gets a callback that clears SidePanel.
                            SidePanel = App.ServiceProvider.CreateInstance<CesViewModel>((SidePanel as EditingToolViewModelBase)?.Type ?? SidePanelType.Nothing, (Action)CloseSurveySidePanel);
                            break;
                        default:
                            SidePanel = null;
                            break;
                        }
                    }
                }
            }
        }

        private void CloseSurveySidePanel()
        {
            SidePanel = null;
        }

        /// <summary>
        /// Only messages sent by this tab or by its current side panel are handled; messages from
        /// any other sender return at once.
        /// </summary>
        private void NotificationReceived(MessengerNotification notificationMessage)
        {
            if (notificationMessage.Sender != this && notificationMessage.Sender != SidePanel)
            {
                return;
            }
            if (notificationMessage.Type == MessengerEnum.DocChanged)
            {
                // The document is refreshed first so the page count is current before missing
                // thumbnails are filled in.
                RefreshChangedPdfDoc();
                Thumbnails.PopulateEmptyThumbnails();
            }
            else if (notificationMessage.Type == MessengerEnum.CloseRightSideWindow)
            {
                SidePanel = null;
            }
            else if (notificationMessage.Type == MessengerEnum.AskCes)
            {
                SetRightSideBar(SidePanelType.Ces);
            }
            else if (notificationMessage.Type == MessengerEnum.SaveProtectedDoc)
            {
                // The password is copied from the protect panel with SecureString.Copy, so the
                // stored value is an independent instance. The save is forced through the
                // isProtectionChanged path, so it happens even without other edits.
                IsCurrentDocumentProtected = true;
                if (notificationMessage.Sender is ProtectViewModel protectVm)
                {
                    _password = protectVm.ProtectionData.Password.Copy();
                }
                MessengerInstance.Send(new MessengerNotification<bool>(sender: false, messageType: MessengerEnum.ReloadRecentFiles));
                SaveFile(null, isProtectionChanged: true);
            }
            else if (notificationMessage.Type == MessengerEnum.SaveAndReopenDoc)
            {
                IsCurrentDocumentProtected = false;
                // _password is null if no password was ever stored, hence the null-conditional
                // call.
                _password?.Clear();
                MessengerInstance.Send(new MessengerNotification<bool>(sender: false, messageType: MessengerEnum.ReloadRecentFiles));
                SaveFile(null, isProtectionChanged: true);
            }
        }

        /// <summary>
        /// Acts only on DocPagesNumbered messages sent by this tab. The tracked event gets the
        /// position name in lower case, the template and the first numbered page. The refresh then
        /// marks the document changed if the PDF reports modifications.
        /// </summary>
        private void DocumentPagesNumbered(MessengerNotification<(PageNumberPositionType Position, string Template, int FromPage)> notificationMessage)
        {
            if (notificationMessage.Sender == this && notificationMessage.Type == MessengerEnum.DocPagesNumbered)
            {
                if (IsCurrentDocumentTracked)
                {
                    TrackEventAsyncCommand.Execute(Event.Tool.PagesNumbered(notificationMessage.Content.Position.ToString().ToLower(), notificationMessage.Content.Template, notificationMessage.Content.FromPage));
                }
                RefreshChangedPdfDoc();
            }
        }

        private void CurrentPageNumberChanged()
        {
            MessengerInstance.Send(new MessengerNotification<int>(this, CurrentPageNumber, MessengerEnum.CurrentPageNumberChanged));
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled. The dialog accepts only
        /// an existing file in an existing folder, and lists PDF files first with an all-files
        /// option.
        /// </summary>
        public string OpenFileDialogAction()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.Filter = "PDF (*.pdf)|*.pdf|All files (*.*)|*.*";
            dlg.DefaultExt = ".pdf";
            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }
            return null;
        }

        public void TryOpenPDF(string filePath, string fileName, string trigger, Action<bool> continuation = null, Func<bool> isDocumentOpened = null)
        {
            TryOpenPDFInternal(filePath, fileName, trigger, continuation, isDocumentOpened);
        }

        /// <summary>
        /// No event is sent for the welcome file, compared without regard to case. A failed open is
        /// reported with protection "unknown" and zero pages and zero time, since nothing was
        /// loaded.
        /// </summary>
        private void TrackOpenFailure(string filePath, string trigger, int fileSize, string error)
        {
            if (!string.Equals(filePath, _documentStorageService.GetWelcomeFilePath(), StringComparison.OrdinalIgnoreCase))
            {
                TrackEventAsyncCommand.Execute(Event.Document.Opened("unknown", trigger, fileSize, 0, 0.0, isFailed: true, error));
            }
        }

        /// <summary>
        /// Any exception from the FileSize getter is turned into 0, so reading the size for a
        /// failure report cannot abort the failure handling.
        /// </summary>
        private static int SafeFileSize(PdfDocumentModel document)
        {
            try
            {
                return document.FileSize;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Every exit calls the continuation once, when one is given. A missing file or a load
        /// exception calls it with false. A successful load calls it with true directly, or through
        /// the password window when the file is protected. On a missing file the toast is shown,
        /// recent files are reloaded and the failure is tracked before returning.
        /// </summary>
        private void TryOpenPDFInternal(string filePath, string fileName, string trigger, Action<bool> continuation = null, Func<bool> isDocumentOpened = null)
        {
            if (!File.Exists(filePath))
            {
                _logger.LogError(TrackingLogger.NotACrash, "Could not open '{FilePath}' (trigger: {Trigger}): file does not exist or is not accessible.", filePath, trigger);
                ToastModel.ShowSimpleError(this, Resource.Exception_FileMissing);
                MessengerInstance.Send(new MessengerNotification<bool>(sender: true, messageType: MessengerEnum.ReloadRecentFiles));
                TrackOpenFailure(filePath, trigger, 0, "Missing|file does not exist or is not accessible");
                continuation?.Invoke(obj: false);
                return;
            }
            NewDocumentToOpen = new PdfDocumentModel(filePath, fileName, trigger);
            // The file state is captured before the load attempt, so the failure description
            // reflects the file as it was when opening began.
            string failureState = OpenFailure.FileState(filePath);
            try
            {
                NewDocumentToOpen.Doc = PdfLoader.Create(filePath);
                // The tab header switches to the new file name as soon as loading succeeds, before
                // the document is displayed.
                Header = NewDocumentToOpen.FileName;
            }
            catch (Exception ex)
            {
                string openFailure = OpenFailure.Describe(failureState, ex);
                int fileSize = SafeFileSize(NewDocumentToOpen);
                _logger.LogError(TrackingLogger.NotACrash, ex, "Could not open '{FilePath}' (trigger: {Trigger}, size: {Size}, {Failure})", filePath, trigger, fileSize, openFailure);
                ToastModel.ShowSimpleError(this, Resource.Exception_InvalidPDF);
                TrackOpenFailure(filePath, trigger, fileSize, openFailure);
                continuation?.Invoke(obj: false);
                return;
            }
            // When the caller's check reports the document as already opened, the password check
            // is skipped and the continuation gets true.
            if (isDocumentOpened != null && isDocumentOpened())
            {
                continuation?.Invoke(obj: true);
            }
            else if (!NewDocumentToOpen.Doc.InitStdSecurityHandler(string.Empty))
            {
                NewDocumentToOpen.IsProtected = true;
                // Only a ClosingButton result counts as success; it stores the returned password
                // and marks the tab protected. Any other close reason passes false to the
                // continuation.
                MessengerNotificationAction<object, ProtectData> message = new MessengerNotificationAction<object, ProtectData>(Parent, MessengerEnum.OpenProtectedDocumentWindow, NewDocumentToOpen, delegate(ProtectData result)
                {
                    if (result.CloseReason == CloseReason.ClosingButton)
                    {
                        IsCurrentDocumentProtected = true;
                        _password = result.SecuredPassword;
                    }
                    continuation?.Invoke(obj: result.CloseReason == CloseReason.ClosingButton);
                });
                MessengerInstance.Send(message);
            }
            else
            {
                NewDocumentToOpen.IsProtected = false;
                continuation?.Invoke(obj: true);
            }
        }

        /// <summary>
        /// Does nothing without a viewer control, leaving the model pending until the
        /// PDFViewControl setter runs. Any tool other than Select is reset first. The model is then
        /// made current, the page number is reset to 1 and the tracked flag is computed against the
        /// welcome file path.
        /// </summary>
        private void OpenNewPdfDocument()
        {
            if (PDFViewControl != null)
            {
                if (LightEditingToolbar.CurrentTool.AnnotationType != LightEditingAnnotationType.Select)
                {
                    LightEditingToolbar.IsSelectToolSelected = true;
                }
                IsCurrentDocumentProtected = NewDocumentToOpen.IsProtected;
                PDFDoc oldDoc = CurrentDocument;
                CurrentOpenedDocument = NewDocumentToOpen;
                CurrentPageNumber = 1;
                IsCurrentDocumentTracked = (CurrentOpenedDocument.FilePath != _documentStorageService.GetWelcomeFilePath());
                // The stopwatch starts and OnSetDoc is subscribed before CurrentDocument is
                // assigned, so a callback raised as a result of that assignment is caught and
                // timed.
                _openFileStopwatch = new Stopwatch();
                _openFileStopwatch.Start();
                PDFViewControl.OnSetDoc += OnSetDoc;
                CurrentDocument = NewDocumentToOpen.Doc;
                // The previous document is disposed on a pool thread only after the new one is
                // assigned, keeping that work off the calling thread.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    oldDoc?.Dispose();
                });
                _filePath = NewDocumentToOpen.FilePath;
                SidePanel = null;
                NewDocumentToOpen = null;
                // Each tracked open adds one to the persisted DocumentsProcessed count and saves
                // the settings right away.
                if (IsCurrentDocumentTracked)
                {
                    Settings.Default.DocumentsProcessed = Settings.Default.DocumentsProcessed + 1;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself first so it runs once per open. It then stops the stopwatch and
        /// sends the Opened event with the protection state, page count, elapsed milliseconds and
        /// tab summary. Finally it announces the loaded document.
        /// </summary>
        private void OnSetDoc(PDFViewWPF viewer)
        {
            PDFViewControl.OnSetDoc -= OnSetDoc;
            _openFileStopwatch.Stop();
            if (IsCurrentDocumentTracked)
            {
                TrackEventAsyncCommand.Execute(Event.Document.Opened((IsCurrentDocumentProtected ? "protected" : "unprotected"), CurrentOpenedDocument.OpenSourceTrigger, CurrentOpenedDocument.FileSize, CurrentOpenedDocument.Doc.GetPageCount(), _openFileStopwatch.ElapsedMilliseconds, isFailed: false, TrackTabs()));
            }
            SendDocLoadedMessage();
        }

        /// <summary>
        /// Counts document tabs in this window and across all open windows. For example, 2 here and
        /// 5 in all across 3 windows give "2 tabs;3 tabs/2 windows".
        /// </summary>
        public string TrackTabs()
        {
            int docTabs = Parent.Tabs.Where((TabViewModelBase t) => t is DocumentViewModel).Count();
            int windowCount = MultipleWindowManager.Current.OpenWindows.Count();
            int allDocTabs = 0;
            foreach (ITabWindow window in MultipleWindowManager.Current.OpenWindows)
            {
                MainViewModel windowViewModel = window?.ViewModel;
                if (windowViewModel != null)
                {
                    allDocTabs += windowViewModel.Tabs.Where((TabViewModelBase t) => t is DocumentViewModel).Count();
                }
            }
            return $"{docTabs} tabs;{allDocTabs - docTabs} tabs/{windowCount - 1} windows";
        }

        /// <summary>
        /// IsFileOpen is set before FileInfo is built, so the DocLoaded message always carries
        /// true.
        /// </summary>
        private void SendDocLoadedMessage()
        {
            IsFileOpen = true;
            FileInfo fileInfo = new FileInfo
            {
                FileName = CurrentOpenedDocument.FileName,
                FilePath = CurrentOpenedDocument.FilePath,
                IsFileOpen = IsFileOpen
            };
            MessengerInstance.Send(new MessengerNotification<FileInfo>(this, fileInfo, MessengerEnum.DocLoaded));
        }

        /// <summary>
        /// Unless protection changed, it returns when no file is open or there are no unsaved
        /// changes. Otherwise it saves in place under the current path and the bare header name.
        /// </summary>
        public void SaveFile(string trigger, bool isProtectionChanged)
        {
            if (!isProtectionChanged && (!IsFileOpen || !IsDocChanged))
            {
                return;
            }
            SaveFileWithOptions(_header, _filePath, isSavedAs: false, trigger);
        }

        /// <summary>
        /// Overload bound to SaveFileCommand; the command parameter arrives as the tracking
        /// trigger.
        /// </summary>
        public void SaveFile(string trigger = null)
        {
            SaveFile(trigger, isProtectionChanged: false);
        }

        /// <summary>
        /// Only works while a file is open; cancelling the dialog saves nothing. The chosen path
        /// goes through the save-as branch, which moves the tab to the new file.
        /// </summary>
        private void SaveFileAs(string trigger = null)
        {
            if (IsFileOpen)
            {
                SaveFileDialog dlg = new SaveFileDialog
                {
                    CheckPathExists = true,
                    Filter = "PDF (*.pdf)|*.pdf|All files (*.*)|*.*",
                    DefaultExt = ".pdf"
                };
                if (dlg.ShowDialog() == true)
                {
                    SaveFileWithOptions(_header, dlg.FileName, isSavedAs: true, trigger);
                }
            }
        }

        /// <summary>
        /// Saves with e_compatibility, and uses the model's path when filePath is null. A failure
        /// tracks the error (only with a trigger on a tracked document) and shows a toast, and it
        /// leaves IsDocChanged set; the close confirmation relies on that. A success clears the
        /// flag, refreshes undo and redo, sends DocSaved and tracks Saved or SavedAs.
        /// </summary>
        private void SaveFileWithOptions(string fileName, string filePath, bool isSavedAs, string trigger)
        {
            try
            {
                CurrentDocument.Save(filePath ?? CurrentOpenedDocument.FilePath, SDFDoc.SaveOptions.e_compatibility);
                IsDocChanged = false;
                UndoCommand.RaiseCanExecuteChanged();
                RedoCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                if (isSavedAs)
                {
                    if (!string.IsNullOrEmpty(trigger) && IsCurrentDocumentTracked)
                    {
                        TrackEventAsyncCommand.Execute(Event.Document.SavedAs(trigger, isFailed: true, ex.Message));
                    }
                }
                else if (!string.IsNullOrEmpty(trigger) && IsCurrentDocumentTracked)
                {
                    TrackEventAsyncCommand.Execute(Event.Document.Saved(trigger, isFailed: true, ex.Message));
                }
                ToastModel.ShowSimpleError(this, Resource.Exception_SavePdfFailed);
                return;
            }
            MessengerInstance.Send(new MessengerNotification<FileInfo>(this, new FileInfo
            {
                FileName = fileName,
                FilePath = filePath,
                IsFileOpen = true
            }, MessengerEnum.DocSaved));
            IsDocChanged = false;
            if (isSavedAs)
            {
                // Header, model path and _filePath all take the new path, so later saves, prints
                // and OpenInFolder use the file just written.
                Header = Path.GetFileName(filePath);
                CurrentOpenedDocument.FilePath = filePath;
                _filePath = filePath;
                if (!string.IsNullOrEmpty(trigger) && IsCurrentDocumentTracked)
                {
                    TrackEventAsyncCommand.Execute(Event.Document.SavedAs(trigger));
                }
            }
            else if (!string.IsNullOrEmpty(trigger) && IsCurrentDocumentTracked)
            {
                TrackEventAsyncCommand.Execute(Event.Document.Saved(trigger));
            }
        }

        /// <summary>
        /// Closing a tab always goes through the unsaved-changes check.
        /// </summary>
        public override void Close()
        {
            ShowSaveBeforeCloseConfirmationModal();
        }

        /// <summary>
        /// The pending document is closed and dropped first. Then the viewer closes its document
        /// before the PDFDoc object itself is closed. The flags and header are reset, and DocClosed
        /// is sent.
        /// </summary>
        public void ClosePDF()
        {
            if (NewDocumentToOpen != null)
            {
                NewDocumentToOpen.Doc?.Close();
                NewDocumentToOpen = null;
            }
            PDFDoc oldDoc = CurrentDocument;
            PDFViewControl?.CloseDoc();
            oldDoc?.Close();
            IsDocChanged = false;
            IsFileOpen = false;
            Header = string.Empty;
            IsDocChanged = false;
            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.DocClosed));
        }

        /// <summary>
        /// A document without unsaved changes closes at once with no dialog.
        /// </summary>
        private void ShowSaveBeforeCloseConfirmationModal()
        {
            if (!IsDocChanged)
            {
                ClosePDF();
                return;
            }
            // Defaults to staying, so any result other than SecondaryButton or ClosingButton keeps
            // the tab open; the Back branch sets the same value explicitly.
            bool stayOnDoc = true;
            ModalService.Open(Parent, Modal.SaveDocument, null, delegate(CloseReason result)
            {
                // The primary button saves, then closes. The secondary one closes and discards the
                // changes. Any other close keeps the tab open.
                if (result == CloseReason.SecondaryButton || result == CloseReason.ClosingButton)
                {
                    stayOnDoc = false;
                }
                else if (result == CloseReason.Back)
                {
                    stayOnDoc = true;
                }
                if (!stayOnDoc)
                {
                    if (result == CloseReason.ClosingButton)
                    {
                        SaveFile(null);
                        // A failed save keeps IsDocChanged and shows its toast; the tab stays open.
                        if (IsDocChanged) return;
                    }
                    ClosePDF();
                }
            });
        }

        /// <summary>
        /// Does nothing unless a file is open. The current page and the selected thumbnail pages
        /// are read before the document is saved to a new temporary file, and that copy is what the
        /// print service receives.
        /// </summary>
        private void PrintFile(string trigger)
        {
            if (IsFileOpen)
            {
                int currentPageNumber = PDFViewControl.CurrentPageNumber;
                int[] selectedPageNumbers = Thumbnails.SelectedThumbnails.Select((ThumbnailItem x) => x.PageNumber).ToArray();
                string filePath = Path.GetTempFileName();
                CurrentDocument.Save(filePath, SDFDoc.SaveOptions.e_compatibility);
                // NetworkCredential turns the SecureString into a plain string for the print
                // service. An unprotected document is sent with an empty password.
                string password = IsCurrentDocumentProtected ? new NetworkCredential(string.Empty, _password).Password : string.Empty;
                PrintResult result = _printService.Print(filePath, password, _filePath, currentPageNumber, selectedPageNumbers);
                bool isFailed = result != PrintResult.Completed;
                string errorReason = isFailed ? result.ToString() : string.Empty;
                // A cancelled print is not tracked. Any other result except Completed is tracked
                // as failed, with the result's enum name as the reason.
                if (IsCurrentDocumentTracked && result != PrintResult.Canceled)
                {
                    TrackEventAsyncCommand.Execute(Event.Document.Printed(trigger, CurrentOpenedDocument.Doc.GetPageCount(), isFailed, errorReason));
                }
            }
        }

        /// <summary>
        /// When the PDF reports modifications, the viewer takes a snapshot and the tab is marked
        /// changed. The layout is updated in every case, and the current page count is broadcast
        /// when a document exists.
        /// </summary>
        private void RefreshChangedPdfDoc()
        {
            PDFDoc doc = CurrentDocument;
            if (doc != null && doc.IsModified())
            {
                PDFViewControl.TakeSnapshot(true);
                IsDocChanged = true;
            }
            PDFViewControl.UpdatePageLayout();
            if (doc != null)
            {
                MessengerInstance.Send(new MessengerNotification<int>(this, doc.GetPageCount(), MessengerEnum.TotalPageNumberChanged));
            }
        }

        public RelayCommand UndoCommand { get; private set; }

        private void Undo()
        {
            PDFViewControl.Undo();
        }

        /// <summary>
        /// Returns false while no viewer control is attached; CanRedo works the same way.
        /// </summary>
        public bool CanUndo()
        {
            return PDFViewControl?.CanUndo() ?? false;
        }

        public RelayCommand RedoCommand { get; private set; }

        private void Redo()
        {
            PDFViewControl.Redo();
        }

        public bool CanRedo()
        {
            return PDFViewControl?.CanRedo() ?? false;
        }

        public RelayCommand<HistoryChangedEventArgs> HistoryChangedCommand { get; private set; }

        /// <summary>
        /// After an undo or redo, missing thumbnails are filled in and IsDocChanged takes the
        /// document's own IsModified value. Undo and redo availability is refreshed for every
        /// history change, whatever its kind.
        /// </summary>
        private void HistoryChanged(HistoryChangedEventArgs args)
        {
            if (args.IsUndo || args.IsRedo)
            {
                Thumbnails.PopulateEmptyThumbnails();
                PDFDoc doc = CurrentDocument;
                if (doc != null)
                {
                    IsDocChanged = doc.IsModified();
                }
            }
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }
    }
}
