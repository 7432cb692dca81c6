/*
 * Drives one batch-tool tab. The side-panel type chosen at construction decides the tab header,
 * the icon, the tool panel shown beside the list, and which file kinds (PDF, image or Office) may
 * be added. Files come from the open-file dialog or from a drop and pass through
 * AddFilesToListAsync, which builds the entries on a worker thread and then appends them to
 * BatchProcess.ConvertedDocument. Notifications sent by the current side panel either swap it for
 * a survey panel or close it, and in both cases mark the run processed. StartOver clears the
 * survey and the list and then rebuilds the panel.
 */
using System.Diagnostics;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.IO;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using Microsoft.Win32;
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Modules.BatchTools.Models;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Modules.Surveys;
using Obvabex.Application.Services;
using Obvabex.Application.Services.Conversion;
using Obvabex.Application.Services.OfficeToPdfConversion;
using Obvabex.Application.ViewModels;
using Obvabex.Translations;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.Modules.BatchTools;

public class BatchProcessViewModel : TabViewModelBase
{
    /// <summary>
    /// Assigned in the constructor before CreateSidePanel runs, because CreateSidePanel reads its
    /// ConversionService when it builds the Office-to-PDF panel.
    /// </summary>
    public IBatchProcessService BatchProcessService;
    
    /// <summary>
    /// Entries include the leading dot and are lower case. AddFilesToListAsync tests paths against
    /// them only in image-to-PDF mode.
    /// </summary>
    public static HashSet<string> AllowedImageExtensions = new() { ".jpg", ".jpeg", ".png", ".gif" };
    
    /// <summary>
    /// Starts with an empty document list, so AddFilesToListAsync, RemoveFile and RemoveAllFiles
    /// can use ConvertedDocument without a null check.
    /// </summary>
    private BatchProcessModel _batchProcess = new BatchProcessModel { ConvertedDocument = [] };
    private bool _isSelected = true;
    private readonly ITrackingService _trackingService;
    private readonly IDocumentStorageService _documentStorageService;
    /// <summary>
    /// Fixed for the tab's lifetime. It selects the panel, the allowed file kinds, whether
    /// duplicate paths are rejected and whether protected PDFs are marked as failed.
    /// </summary>
    private readonly SidePanelType _sidePanelType;
    private DragDropViewModel _dragDrop;
    private EditingToolViewModelBase _sidePanel;
    private SurveyViewModelBase _surveySidePanel;
   
    public BatchProcessViewModel(
        MainViewModel parent,
        SidePanelType sidePanelType,
        IBatchProcessService batchProcessService,
        ISessionService sessionService,
        ITrackingService trackingService,
        IModalService modalService,
        IDocumentStorageService documentStorageService) : base(parent, sessionService, trackingService, modalService)
    {
        BatchProcessService = batchProcessService;
        _trackingService = trackingService;
        
        _documentStorageService = documentStorageService;

        _sidePanelType = sidePanelType;

        DataLoadingCommand = new RelayCommand(DataLoading, false);
        OpenFileDialogCommand = new AsyncCommand(OpenFileDialogAsync);
        RemoveAllFilesCommand = new RelayCommand(RemoveAllFiles, false);
        RemoveFileCommand = new RelayCommand<ConvertedDocument>(RemoveFile, false);
        OpenFileCommand = new RelayCommand<ConvertedDocument>(OpenFile, false);
        OpenFolderCommand = new RelayCommand<ConvertedDocument>(OpenFolder, false);
        StartOverCommand = new RelayCommand(StartOver, false);

        // NotificationReceived ignores any message whose sender is not the current SidePanel, so a
        // panel that has been replaced cannot change this tab.
        MessengerInstance.Register<MessengerNotification>(this, NotificationReceived, false);
        
        DragDrop = new DragDropViewModel();
        
        // Must come after the assignments above, since it reads _sidePanelType and
        // BatchProcessService.
        CreateSidePanel();
    }

    /// <summary>
    /// Sets the header, the icon and the tool panel for the current type; a type not listed in the
    /// switch leaves all three unchanged. Panels built through the service provider receive this
    /// view model as an argument, while the Office-to-PDF panel is built directly with the
    /// conversion, tracking and storage services. The constructor calls this and StartOver calls it
    /// again, so each call replaces the previous panel.
    /// </summary>
    private void CreateSidePanel()
    {
        switch (_sidePanelType)
        {
            case SidePanelType.BatchCompress:
                Header = "CompressPDF";
                IconStyle = "TabButton.Compress";
                SidePanel  = App.ServiceProvider.CreateInstance<CompressViewModel>(this);
                break;
            case SidePanelType.BatchConvert:
                Header = "PdfToOffice";
                IconStyle = "TabButton.Convert";
                SidePanel = App.ServiceProvider.CreateInstance<PdfToOfficeViewModel>(this);
                break;
            case SidePanelType.BatchConvertOfficeToPdf:
                Header = "OfficeToPdf";
                IconStyle = "TabButton.Convert";
                SidePanel = new OfficeToPdfConversionViewModel(BatchProcessService.ConversionService, _trackingService, _documentStorageService, this);
                break;
            case SidePanelType.BatchLock:
                // nameof yields the member name "Button_Protect" rather than the translated text,
                // so Header holds a key string here, like the literal cases.
                Header = nameof(Resource.Button_Protect);
                IconStyle = "TabButton.Protect";
                SidePanel = App.ServiceProvider.CreateInstance<ProtectViewModel>(this);
                break;
            case SidePanelType.BatchUnlock:
                Header = "UnlockPDF";
                IconStyle = "TabButton.Unlock";
                SidePanel = App.ServiceProvider.CreateInstance<UnprotectViewModel>(this);
                break;
            case SidePanelType.BatchMerge:
                Header = "MergePDF";
                IconStyle = "TabButton.Merge";
                SidePanel  = App.ServiceProvider.CreateInstance<MergeViewModel>(this);
                break;
            case SidePanelType.BatchImageToPdf:
                Header = nameof(Resource.ImageToPdf_Header);
                IconStyle = "TabButton.ImageToPdf";
                SidePanel  = App.ServiceProvider.CreateInstance<ImageToPdfViewModel>(this);
                break;
            case SidePanelType.BatchPdfToImage:
                Header = nameof(Resource.Button_PdfToImage);
                IconStyle = "TabButton.ImageToPdf";
                SidePanel  = App.ServiceProvider.CreateInstance<PdfToImageViewModel>(this);
                break;
        }

        // Resets the status so that a restarted tab leaves the processed state that
        // NotificationReceived sets.
        EditingToolStatusType = EditingToolStatusType.IsDefault;

        // The three flags depend only on the fixed type. Raising them here lets bindings refresh
        // after StartOver as well as at start.
        RaisePropertyChanged(nameof(IsImageDocumentsAllowed));
        RaisePropertyChanged(nameof(IsOfficeDocumentsAllowed));
        RaisePropertyChanged(nameof(IsPdfDocumentsAllowed));
    }

    /// <summary>
    /// Exactly one of these three flags is true for any type. For example, BatchMerge gives PDF
    /// only and BatchImageToPdf gives images only.
    /// </summary>
    public bool IsImageDocumentsAllowed => Type == SidePanelType.BatchImageToPdf;
    public bool IsOfficeDocumentsAllowed => Type == SidePanelType.BatchConvertOfficeToPdf;
    public bool IsPdfDocumentsAllowed => Type != SidePanelType.BatchConvertOfficeToPdf && Type != SidePanelType.BatchImageToPdf;
    public SidePanelType Type => _sidePanelType;
    
    private void DataLoading()
    {
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
    public DragDropViewModel DragDrop 
    { 
        get => _dragDrop;
        set => Set(ref _dragDrop, value);
    }
    
    public BatchProcessModel BatchProcess
    {
        get => _batchProcess;
        set => Set(ref _batchProcess, value);
    }
    
    public EditingToolViewModelBase SidePanel 
    { 
        get => _sidePanel; 
        set => Set(ref _sidePanel, value);
    }

    public SurveyViewModelBase SurveySidePanel
    {
        get => _surveySidePanel; 
        set => Set(ref _surveySidePanel, value);
    }
    
    public RelayCommand<ConvertedDocument> RemoveFileCommand { get; }
    public RelayCommand<ConvertedDocument> OpenFileCommand { get; }
    public RelayCommand<ConvertedDocument> OpenFolderCommand { get; }
    public AsyncCommand OpenFileDialogCommand { get; }
    public RelayCommand RemoveAllFilesCommand { get; }
    public RelayCommand StartOverCommand { get; }
    
    public RelayCommand DataLoadingCommand { get; }

    private void NotificationReceived(MessengerNotification notificationMessage)
    {
        // An AskCes message from the active panel swaps that panel for a survey panel. The survey
        // receives CloseSurveySidePanel so it can remove itself later.
        if (notificationMessage.Type == MessengerEnum.AskCes && notificationMessage.Sender == SidePanel)
        {
            SurveySidePanel = App.ServiceProvider.CreateInstance<CesViewModel>(_sidePanelType, new Action(CloseSurveySidePanel));
            SidePanel = null;
            EditingToolStatusType = EditingToolStatusType.IsProcessed;
        }
        else if (notificationMessage.Type == MessengerEnum.CloseRightSideWindow && notificationMessage.Sender == SidePanel)
        {
            // CloseRightSideWindow only drops the panel. Both branches mark the run processed,
            // which leaves the result list on screen.
            SidePanel = null;
            EditingToolStatusType = EditingToolStatusType.IsProcessed;
        }
    }
    
    private void OpenFolder(ConvertedDocument convertedDocument)
    {
        // Uses the output path, not the source path, so the folder shown is where the converted
        // file was written.
        _documentStorageService.OpenInFolder(convertedDocument.ConvertedFilePath);
    }

    private void CloseSurveySidePanel()
    {
        SurveySidePanel = null;
    }

    private void StartOver()
    {
        // The order matters: the survey goes first, then the list is emptied, then CreateSidePanel
        // rebuilds the panel and resets the status to IsDefault.
        SurveySidePanel = null;
        RemoveAllFiles();
        CreateSidePanel();
    }
    
    private void OpenFile(ConvertedDocument convertedDocument)
    {
        // Returns silently for a null item or when the output file is no longer on disk.
        if(convertedDocument == null || !File.Exists(convertedDocument.ConvertedFilePath))
            return;
        
        // PDF outputs open inside the application as a new document; any other output goes to the
        // operating-system shell.
        if (convertedDocument.ConvertedFilePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
        {
            Parent.TryOpenPDF(convertedDocument.ConvertedFilePath, convertedDocument.ConvertedFileName, "batch-filelist");
        }
        else
        {
            // UseShellExecute makes the operating system open the file with its associated
            // program. Disposing the Process object does not close that program.
            using var p = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = convertedDocument.ConvertedFilePath,
                    UseShellExecute = true
                }
            };
            p.Start();
        }
    }
    
    /// <summary>
    /// Filter for supported files based on allowed extensions, removing duplicates from the list of files.
    /// </summary>
    public async Task AddFilesToListAsync(string[] files)
    {
        // Building the entries reads file sizes and opens each PDF, so this runs on a thread-pool
        // thread. The entries are added to the list only after the await returns.
        var convertedDocuments = await Task.Run(() =>
        {
            var added = new List<ConvertedDocument>();

            foreach (var filePath in files)
            {
                // Skips a path already in the list, except in merge and image-to-PDF modes, where
                // the same file may appear more than once. Only items already in the list are
                // compared, so a path repeated within files is not caught here.
                if (BatchProcess.ConvertedDocument.Any(item => item.SourceFilePath == filePath &&
                                                               _sidePanelType != SidePanelType.BatchMerge &&
                                                               _sidePanelType != SidePanelType.BatchImageToPdf))
                {
                    continue;
                }

                ConvertedDocument? convertedDocument = null;
                
                    
                // The allowed flags are mutually exclusive, so at most one of the three branches
                // below creates an entry. A path that matches none, such as a .docx in PDF mode,
                // leaves convertedDocument null and is dropped.
                if (IsPdfDocumentsAllowed && filePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    convertedDocument = new ConvertedPdf
                    {
                        SourceFilePath = filePath,
                        SourceFileName = Path.GetFileName(filePath),
                        SourceFileSizeText = FileSizeHelper.GetFileSize(filePath),
                        SourceFileSize = FileSizeHelper.GetFileSizeInBytes(filePath),
                    };

                    // May mark the entry as protected or failed before it reaches the list.
                    CheckPdfSecurity(convertedDocument as ConvertedPdf);
                }

                if (IsImageDocumentsAllowed && filePath.EndsWith(AllowedImageExtensions.ToList()))
                {
                    convertedDocument = new ConvertedImage
                    {
                        SourceFilePath = filePath,
                        SourceFileName = Path.GetFileName(filePath),
                        SourceFileSizeText = FileSizeHelper.GetFileSize(filePath),
                        SourceFileSize = FileSizeHelper.GetFileSizeInBytes(filePath),
                    };
                }

                // The candidate suffixes are the member names of OfficeExtension.
                if (IsOfficeDocumentsAllowed && filePath.EndsWith(Enum.GetNames(typeof(OfficeExtension)).ToList()))
                {
                    convertedDocument = new ConvertedOffice
                    {
                        SourceFilePath = filePath,
                        SourceFileName = Path.GetFileName(filePath),
                        SourceFileSizeText = FileSizeHelper.GetFileSize(filePath),
                        SourceFileSize = FileSizeHelper.GetFileSizeInBytes(filePath),
                    };
                }

                if (convertedDocument != null)
                    added.Add(convertedDocument);
            }

            return added;
            
        });

        // Entries are appended one at a time, in the order the paths were given.
        foreach (var convertedDocument in convertedDocuments)
        {
            BatchProcess.ConvertedDocument.Add(convertedDocument);
        }
    }

    /// <summary>
    /// Opens the PDF and calls InitStdSecurityHandler. If it succeeds, any failure reason is
    /// cleared and the state is reset to None. If it fails, the file is marked protected, and
    /// outside unlock mode it is also marked failed with a translated reason. Any exception,
    /// including one from an unreadable file, is swallowed and leaves the entry as it was built.
    /// </summary>
    private void CheckPdfSecurity(ConvertedPdf? convertedPdf)
    {
        try
        {
            using (var openedPdf = PdfLoader.Create(convertedPdf!.SourceFilePath))
            {
                if (openedPdf.InitStdSecurityHandler(string.Empty))
                {
                    convertedPdf.FailureReason = string.Empty;
                    convertedPdf.ConversionState = ConversionState.None;
                }
                else
                {
                    convertedPdf.IsProtected = true;

                    // In unlock mode a protected file is the expected input, so it stays usable.
                    if (_sidePanelType != SidePanelType.BatchUnlock)
                    {
                        convertedPdf.FailureReason = Resource.BatchProcess_Failure_Protected;
                        convertedPdf.ConversionState = ConversionState.Failed;
                    }
                }
            }
        }
        catch 
        {
            // ignored
        }
    }

    private void RemoveFile(ConvertedDocument convertedDocument)
    {
        BatchProcess.ConvertedDocument.Remove(convertedDocument);
    }

    private void RemoveAllFiles()
    {
        BatchProcess.ConvertedDocument.Clear();
    }
    
    /// <summary>
    /// The filter depends on the mode. Every filter also offers "All files", so AddFilesToListAsync
    /// still has to check the extensions.
    /// </summary>
    private async Task OpenFileDialogAsync()
    {
        var ofd = new OpenFileDialog
        {
            CheckFileExists = true,
            CheckPathExists = true,
            Multiselect = true,
        };

        if (IsPdfDocumentsAllowed)
        {
            ofd.Filter = "PDF (*.pdf)|*.pdf|All files (*.*)|*.*";
            ofd.DefaultExt = ".pdf";
        }
        else if (IsImageDocumentsAllowed)
        {
            ofd.Filter = "Images |*.png;*.jpg;*.jpeg;*.gif;|All files (*.*)|*.*";
        }
        else if (IsOfficeDocumentsAllowed)
        {
            ofd.Filter = "Office documents |*.docx;*.doc;*.xlsx;*.xls;*.pptx;*.ppt|Word File |*.docx;*.doc|Spreadsheet |*.xls ;*.xlsx|Presentation |*.pptx;*.ppt|All files (*.*)|*.*";
        }

        // ShowDialog returns a nullable bool. Only an explicit true adds files; cancelling or
        // closing the dialog does nothing.
        var result = ofd.ShowDialog();

        if (result == true)
        {
            await AddFilesToListAsync(ofd.FileNames);
        }
    }
}
