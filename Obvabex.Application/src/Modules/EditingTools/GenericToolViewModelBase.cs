/*
 * Base view model for the side-panel tools. It wires the commands, gates paid tools behind a pro
 * check and runs a tool's work. A click goes through two stages. TryShowUpsellCommand runs before
 * the command: it may refresh the authentication state, and it either opens the upsell modal or
 * defers to PrepareProcess. ProcessCommand then calls TryProcessAsync, which repeats the pro/free
 * check, runs the subclass's ProcessAsync, counts the run for the CES prompt in settings, and then
 * either asks for CES or closes the panel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using pdftron.PDF;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;
using ObvaBex.Desktop.Tracking;
using Obvabex.Translations;
using AsyncAwaitBestPractices.MVVM;
using Obvabex.Application.Models;
using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Modules.EditingTools;

public abstract class GenericToolViewModelBase : ContextViewModelBase
{
    protected readonly SidePanelType _sidePanelType;
    protected readonly TabViewModelBase _parent;
    protected readonly INotificationService _notificationService;
    protected readonly IDocumentStorageService _documentStorageService;
    protected CancellationTokenSource _cancellationTokenSource;

    public abstract bool IsSingleFile { get; }
    protected abstract bool CanProcess(object state);
    protected abstract Task ProcessAsync(object state);
    /// <summary>
    /// Defaults that subclasses may overwrite in their constructors; MergeViewModel sets them to 1
    /// and 2.
    /// </summary>
    protected int _degreeOfParallelism = 4;
    protected int _minimumAmountOfFiles = 1;

    protected GenericToolViewModelBase(TabViewModelBase parent, SidePanelType type, ISessionService sessionService, INotificationService notificationService, ITrackingService trackingService, IModalService modalService, IDocumentStorageService documentStorageService)
        : base(sessionService, trackingService, modalService)
    {
        _parent = parent;
        _sidePanelType = type;
        _notificationService = notificationService;
        _documentStorageService = documentStorageService;

        // Exposed as a plain delegate rather than a command so the button can await the bool
        // before its command runs.
        TryShowUpsellCommand = TryShowUpsellAsync;
        DataLoadingCommand = new RelayCommand(DataLoading);
        // CanProcess decides whether the command is enabled, and TryProcessAsync does the work.
        ProcessCommand = new AsyncCommand<object>(TryProcessAsync, CanProcess);
        CloseRightSideWindowCommand = new RelayCommand(CloseRightSideWindow);
        // Only the tool types listed in HasFileLocationSelector get an output location
        // selector; for every other type this property stays null, so callers must check for null.
        FileLocationSelector = HasFileLocationSelector() ? App.ServiceProvider.CreateInstance<FileLocationSelectorViewModel>(this, IsSaveOptionsVisible()) : null;

        // IsProBadgeVisible depends on Context.IsProUser, so it must be re-raised when
        // authentication changes. Otherwise the badge would keep its old state after sign-in or
        // sign-out.
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification<bool>>(this, NotificationMessageReceived);
    }

    private void NotificationMessageReceived(MessengerNotification<bool> notificationMessage)
    {
        if (notificationMessage.Type == MessengerEnum.AuthenticationChanged)
        {
            RaisePropertyChanged(nameof(IsProBadgeVisible));
        }
    }

    public TabViewModelBase Parent => _parent;
    public SidePanelType Type => _sidePanelType;
    public FileLocationSelectorViewModel FileLocationSelector { get; }
    public virtual bool IsToolViewChanged { get; }

    public bool IsProBadgeVisible => !Context.IsProUser && !IsFreeTool();

    protected virtual bool IsFreeTool()
    {
        // These tool types run without a pro account, so the badge, the upsell modal and the pro
        // gate in TryProcessAsync all skip them.
        return _sidePanelType is SidePanelType.NumberPage or SidePanelType.Unlock or SidePanelType.Lock or SidePanelType.BatchUnlock or SidePanelType.BatchLock or SidePanelType.Extract or SidePanelType.Split;
    }

    private bool HasFileLocationSelector()
    {
        switch (_sidePanelType)
        {
            case SidePanelType.Compress:
            case SidePanelType.Convert:
            case SidePanelType.Lock:
            case SidePanelType.Unlock:
            case SidePanelType.BatchCompress:
            case SidePanelType.BatchConvert:
            case SidePanelType.BatchConvertOfficeToPdf:
            case SidePanelType.BatchLock:
            case SidePanelType.BatchUnlock:
            case SidePanelType.Extract:
            case SidePanelType.Split:
            case SidePanelType.BatchImageToPdf:
            case SidePanelType.BatchPdfToImage:
            case SidePanelType.PdfToImage:
                return true;

            default:
                return false;
        }
    }
    /// <summary>
    /// Decides whether the file location selector shows save options. All five types here are also
    /// in HasFileLocationSelector, so the selector exists whenever this returns true.
    /// </summary>
    private bool IsSaveOptionsVisible()
    {
        switch (_sidePanelType)
        {
            case SidePanelType.BatchCompress:
            case SidePanelType.Lock:
            case SidePanelType.BatchLock:
            case SidePanelType.Unlock:
            case SidePanelType.BatchUnlock:
                return true;

            default:
                return false;
        }
    }
    /// <summary>
    /// Null when the parent is not a DocumentViewModel, for example a batch parent, or when no view
    /// control or document is loaded.
    /// </summary>
    public PDFDoc CurrentDocument => (_parent as DocumentViewModel)?.PDFViewControl?.CurrentDocument;
    public RelayCommand DataLoadingCommand { get; }
    public IAsyncCommand<object> ProcessCommand { get; }
    public RelayCommand CloseRightSideWindowCommand { get; set; }
    public bool IsCurrentDocumentTracked { get; set; }

    public string GetWelcomeFilePath() => _documentStorageService.GetWelcomeFilePath(false);

    protected virtual void DataLoading() { }

    protected virtual void CloseRightSideWindow()
    {
        CloseToolOrAskCes();
    }

    protected virtual void CloseToolOrAskCes()
    {
        // The per-tool date of the last CES ask and the number of completed runs since that ask,
        // both read from user settings.
        DateTime cesAskedForTool = Properties.Settings.Default.GetCesAsked(_sidePanelType);
        int cesAmount = Properties.Settings.Default.GetCesAmount(_sidePanelType);

        // All three conditions must hold: enough days since CES was last asked for any tool,
        // enough days since it was asked for this tool, and enough runs of this tool. For example,
        // with a process limit of 3, the third completed run can trigger the ask once both day
        // limits have passed.
        if (Properties.Settings.Default.CesLastAsked.DaysElapsedUntilToday() >= Properties.Settings.Default.CesDayLimit
            && cesAskedForTool.DaysElapsedUntilToday() >= Properties.Settings.Default.CesToolDayLimit
            && cesAmount >= Properties.Settings.Default.CesProcessLimit)
        {
            // Only the AskCes message is sent in this branch, not CloseRightSideWindow.
            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.AskCes));

            // Stamping the time and resetting the count to 0 restarts both the day wait and the
            // run count for this tool.
            Properties.Settings.Default.SetCesAsked(_sidePanelType, DateTime.Now);
            Properties.Settings.Default.SetCesAmount(_sidePanelType, 0);
        }
        else
        {
            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseRightSideWindow));
        }
    }

    protected virtual void SaveToolSettings(object state)
    {
        // Increments this tool's run count used by CloseToolOrAskCes and persists the settings.
        // Overrides call this after storing their own settings.
        Properties.Settings.Default.IncreaseCesAmount(_sidePanelType);
        Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Return true to stop the click after the upsell check (SuspendedButton.BeforeCommand). The
    /// default false lets the command run.
    /// </summary>
    protected virtual bool PrepareProcess()
    {
        return false;
    }

    public Func<Task<bool>> TryShowUpsellCommand { get; }

    private async Task<bool> TryShowUpsellAsync()
    {
        // The refresh runs only for a signed-in, non-pro user of a paid tool, so a pro status
        // gained since the last check is picked up before the upsell is shown.
        if (Context.IsAuthenticated && !Context.IsProUser && !IsFreeTool())
        {
            await Context.UpdateAuthenticationStateAsync();
        }

        // Checked again after the refresh. Pro users and free tools return PrepareProcess's
        // answer, which is false by default and lets the command run.
        if (Context.IsProUser || IsFreeTool())
        {
            return PrepareProcess();
        }

        // The modal is opened on the parent's own parent, with the tool type's description as its
        // argument.
        ModalService.Open(Parent.Parent, Models.Modal.Upsell, _sidePanelType.EnumDescription());
        
        // True stops the click, so ProcessCommand does not run after the upsell.
        return true;
    }

    protected async Task TryProcessAsync(object state)
    {
        // Repeats the gate from TryShowUpsellAsync, so the command does nothing when neither
        // condition holds.
        if (Context.IsProUser || IsFreeTool())
        {
            await ProcessAsync(state);

            // Runs only after ProcessAsync has finished without throwing, so the finished run is
            // counted before CloseToolOrAskCes compares the count with its limit.
            SaveToolSettings(state);

            CloseToolOrAskCes();
        }
    }
}
