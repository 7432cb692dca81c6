using AsyncAwaitBestPractices.MVVM;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Tracking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Obvabex.Application.Properties;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Modules.BatchTools;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Services;
using Obvabex.Application.Views;
using Obvabex.Desktop.Services.Interfaces;
using Obvabex.Translations;
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Obvabex.Application.ViewModels
{
    /// <summary>
    /// Home tab of a window and owner of its tab list; each window has its own instance, so
    /// cross-window checks go through MultipleWindowManager.
    /// </summary>
    public class MainViewModel : TabViewModelBase
    {
        private readonly ILogger<MainViewModel> _logger;
        private readonly IUpdateService _updateService;
        private readonly IUtilitiesService _utilitiesService;
        /// <summary>
        /// Static, so only the first window loaded in this process runs the version check,
        /// install/open tracking and the update modal.
        /// </summary>
        private static bool _isFirstTimeLoadingInfo = true;
        private bool _showUpdateAvailable;
        /// <summary>
        /// Static, so once any window has shown the default reader modal or the update modal, no
        /// other window shows the default reader modal again in this process.
        /// </summary>
        private static bool _showDefaultReaderWindow = true;
        private TabViewModelBase _selectedTab;
        private bool _isReloadingInfo;
        /// <summary>
        /// MinValue lets the first AppLoadedAsync call pass the 10 second throttle.
        /// </summary>
        private DateTime _lastInfoReload = DateTime.MinValue;

        /// <summary>
        /// The tabs of the tabcontrol layout, including this home tab.
        /// </summary>
        public ObservableCollection<TabViewModelBase> Tabs { get; } = new();

        public MainViewModel(
            ISessionService sessionService,
            ITrackingService trackingService,
            IModalService modalService,
            IUtilitiesService utilitiesService,
            IUpdateService updateService,
            ILogger<MainViewModel> logger)
            : base(parent: null, sessionService, trackingService, modalService)
        {
            _utilitiesService = utilitiesService;
            _updateService = updateService;
            _logger = logger;

            AppLoadedAsyncCommand = new AsyncCommand(AppLoadedAsync);
            OpenFileDialogCommand = new RelayCommand<string>(OpenFileDialog);
            OpenBatchProcessCommand = new RelayCommand<SidePanelType>((type) => OpenBatchProcess(type, "left-side-panel"));
            CloseTabCommand = new RelayCommand<TabViewModelBase>(CloseTab);
            OpenStringLinkCommand = new RelayCommand<string>(OpenLink);
            OpenSendFeedBackWindowCommand = new RelayCommand<string>(OpenFeedbackWindow);
            OpenAboutCommand = new RelayCommand<string>(OpenAbout);
            CloseAboutCommand = new RelayCommand(() => MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow)));
            OpenLanguageSelectorWindowCommand = new RelayCommand<string>(OpenLanguageSelectorWindow);
            OpenLoginModalCommand = new RelayCommand(OpenLoginModal);
            OpenRegisterModalCommand = new RelayCommand(OpenRegisterModal);
            OpenLogoutModalCommand = new RelayCommand(OpenLogoutModal);

            Header = "Home";
            IconStyle = "TabButton.Home";
            IsPinned = true;
            // Subscribe before adding this tab so the home tab also gets its Parent set to this
            // view model.
            Tabs.CollectionChanged += OnTabsChanged;
            // The home tab is always index 0, which RemoveTab and the "fewer than 2 tabs" close
            // check depend on.
            Tabs.Add(this);
            SelectedTab = this;

            RecentFiles = App.ServiceProvider.CreateInstance<FilesViewModel>(this);

            // DocClosed messages from any tab on this messenger end up in RemoveTab.
            MessengerInstance.Register<MessengerNotification>(this, TabClosed);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification<bool>>(this, NotificationMessageReceived);
        }

        public override string Title => nameof(Resource.Window_DefaultTitle);
        public string WindowTitle => Context.IsProUser ? Resource.Window_DefaultTitle + " Pro" : Resource.Window_DefaultTitle;

        private void NotificationMessageReceived(MessengerNotification<bool> notificationMessage)
        {
            if (notificationMessage.Type == MessengerEnum.AuthenticationChanged)
            {
                // WindowTitle depends on Context.IsProUser, so it is re-raised when sign-in state
                // changes.
                RaisePropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// ToString(3) gives major.minor.build, for example "1.4.2" from 1.4.2.0.
        /// </summary>
        public string Version { get; } = Resource.Version + " " + Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);
        /// <summary>
        /// The full four-part version is what Settings.Default.AppVersion is compared against to
        /// detect an install or upgrade.
        /// </summary>
        public string VersionFull { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(4) ?? "";

        private void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                // Tabs added from any path, including this home tab, get this view model as
                // Parent; TrackBatchTabs reads Parent.Tabs.
                foreach (TabViewModelBase newItem in e.NewItems) //Set parent for newly added items
                    newItem.Parent = this;
            }
        }

        public bool ShowDefaultReaderWindow
        {
            get
            {
                // Default reader window was shown before and is still set to true
                return _showDefaultReaderWindow
                    // Choice is available (device is Windows 8 or higher)
                    && FileAssociationManager.IsSupported
                    && Settings.Default.ShowDefaultReaderWindow;
            }
            // The setter only clears the in-process flag; the getter still also needs OS support
            // and the saved setting.
            set => _showDefaultReaderWindow = value;
        }

        public AsyncCommand AppLoadedAsyncCommand { get; }
        public RelayCommand OpenLoginModalCommand { get; }
        public RelayCommand OpenRegisterModalCommand { get; }
        public RelayCommand OpenLogoutModalCommand { get; }
        public RelayCommand<string> OpenStringLinkCommand { get; }
        public RelayCommand<string> OpenFileDialogCommand { get; }
        public RelayCommand<SidePanelType> OpenBatchProcessCommand { get; }
        public RelayCommand<TabViewModelBase> CloseTabCommand { get; }
        public RelayCommand<string> OpenAboutCommand { get; }
        public RelayCommand CloseAboutCommand { get; }
        public RelayCommand<string> OpenSendFeedBackWindowCommand { get; }
        public RelayCommand<string> OpenLanguageSelectorWindowCommand { get; }


        public bool ShowUpdateAvailable
        {
            get => _showUpdateAvailable;
            set => Set(ref _showUpdateAvailable, value);
        }

        /// <summary>
        /// The recent files for the home tab
        /// </summary>
        public FilesViewModel RecentFiles { get; }

        /// <summary>
        /// The selected tab in the TabControl
        /// </summary>
        public TabViewModelBase SelectedTab
        {
            get => _selectedTab;
            set
            {
                SetActiveDocument(value);
            }
        }

        /// <summary>
        /// Sets the selected tab, updating tooling and manages state.
        /// </summary>
        /// <param name="value"></param>
        private void SetActiveDocument(TabViewModelBase value)
        {
            TabViewModelBase oldVal = _selectedTab;

            // Re-selecting the current tab returns early, so no Deactivate/Activate pair or
            // TabSelectionChanged message is sent.
            if (oldVal == value)
            {
                return;
            }

            // The old viewer is deactivated before the selection changes, so two viewers are never
            // active at once.
            if (oldVal is DocumentViewModel { PDFViewControl: { } } oldDoc)
            {
                oldDoc.PDFViewControl.Deactivate();
            }

            Set(nameof(SelectedTab), ref _selectedTab, value);
            // SelectedNotification is computed from SelectedTab and has no setter of its own to
            // raise it.
            RaisePropertyChanged(nameof(SelectedNotification));

            if (value is DocumentViewModel { PDFViewControl: { } } newDoc)
            {
                newDoc.PDFViewControl.Activate();
            }

            // The message carries both the new and the old tab; either may be null, and the home
            // tab can be either.
            MessengerInstance.Send(new MessengerNotification(value, oldVal, MessengerEnum.TabSelectionChanged));
        }

        /// <summary>
        /// Notification for the progressbar in the header of the MainWindow.
        /// Only shows notification for chosen tab.
        /// </summary>
        public ProcessingViewModel SelectedNotification => SelectedTab != this ? SelectedTab?.Notification : null;

        public bool CanCloseWindow { get; set; }

        #region PropertySaveCopyRight

        public string AboutCopyRightStart
        {
            get
            {
                // Formats with "*" as a marker and keeps the text before it, so the view can place
                // its own content where the argument goes.
                return string.Format(Resource.About_Copyright, "*").Split("*")[0];
            }
        }

        public string AboutCopyRightEnd
        {
            get
            {
                // Index 1 requires Resource.About_Copyright to contain a format placeholder;
                // without one, Split gives a single element and this throws.
                return string.Format(Resource.About_Copyright, "*").Split("*")[1];
            }
        }

        #endregion

        /// <summary>
        /// Method that is triggered from the MainWindow ContentRendered
        /// with the Loaded event.
        /// </summary>
        private async Task AppLoadedAsync()
        {
            // Calls within 10 seconds of the last start, or while one is still running, are
            // ignored.
            if ((DateTime.Now - _lastInfoReload).TotalSeconds < 10 || _isReloadingInfo) // Prevent method abuse
                return;

            var shownModal = false;
            // The timestamp is taken at the start, so the 10 second window counts from when the
            // reload began, not when it ended.
            _lastInfoReload = DateTime.Now;
            _isReloadingInfo = true;

            // Create init task
            try
            {
                // Both tasks start before the await, so the update check and the authentication
                // refresh run at the same time.
                Task<string> updateCheckTask = _updateService.GetAvailableUpdateAsync();

                List<Task> appLoadTasks =
                [
                    updateCheckTask,
                    Context.UpdateAuthenticationStateAsync()
                ];

                if (_isFirstTimeLoadingInfo)
                {
                    // Check if the new version is not equal to the last, and logs it.
                    if (!String.Equals(Settings.Default.AppVersion, VersionFull))
                    {
                        // An empty stored version means a fresh install; shownModal is set so the
                        // default reader modal is not stacked on first run.
                        if (String.IsNullOrEmpty(Settings.Default.AppVersion)) //Fresh install
                            shownModal = true;
                        // Every version change shows the default reader prompt again, even if the
                        // user dismissed it before.
                        Settings.Default.ShowDefaultReaderWindow = true; //Show default choice notification again
                        // The previous version is read before it is overwritten so the Installed
                        // event can report the upgrade source, which is empty on a fresh install.
                        var lastVersion = Settings.Default.AppVersion;
                        Settings.Default.AppVersion = VersionFull;
                        Settings.Default.Save();
                        TrackEventAsyncCommand.Execute(Event.App.Installed(Environment.OSVersion.Version.ToString(), lastVersion));
                    }
                    else
                    {
                        TrackEventAsyncCommand.Execute(Event.App.Opened(language: TranslationSource.MyLanguage));
                    }
                }

                // One failed task makes WhenAll throw here, so neither the update banner nor the
                // modal is set on that run.
                await Task.WhenAll(appLoadTasks);

                // Check for an update
                ShowUpdateAvailable = !String.IsNullOrEmpty(updateCheckTask.Result);

                // Check if there is a new version, then show window.
                if (_isFirstTimeLoadingInfo && !String.IsNullOrEmpty(updateCheckTask.Result))
                {
                    // The update modal takes priority; clearing the flag keeps the default reader
                    // modal from appearing in this load or later ones.
                    _showDefaultReaderWindow = false;
                    shownModal = true;
                    ModalService.Open(this, Modal.UpdateAvailable, null, result =>
                    {
                        if (result == CloseReason.ClosingButton)
                        {
                            // Only the primary button opens the download link; any other close
                            // reason just dismisses.
                            _utilitiesService.OpenLink(new Uri(Resource.Link_DownloadUpdate));
                        }
                    });

                }
            }
            catch (HttpRequestException)
            {
                // The HttpRequestException is probabaly caused by internet is not available
                _logger.LogWarning("App seems to be offline...");
            }
            catch (UserMessageException exception)
            {
                // Load the app without update check or document usage information
                // The app can run fine without these feature
                ToastModel.ShowSimpleError(exception.UserMessage);
            } catch (Exception exception)
            {
                _logger.LogError(exception, "Exception happened when loading the app");
            }

            // These reset after any outcome, including a caught exception, so a failed load is not
            // retried as a first load.
            _isReloadingInfo = false;
            _isFirstTimeLoadingInfo = false;

            // Evaluated after the try so the default reader prompt can still appear when the
            // network calls fail.
            var showWindow =
                // Default reader window was shown before and is still set to true
                ShowDefaultReaderWindow
                // The user has not already set the choice previously
                && !FileAssociationManager.IsUserChoice
                // Else last known relevant modal was not shown, lets show this as it concerns the user
                && !shownModal;

            if (showWindow)
            {
                // Show default reader choice window
                _showDefaultReaderWindow = false;

                // Helper window will open the modal
                ModalService.Open(this, Modal.DefaultReader);
            }
        }


        /// <summary>
        /// Overwritten close method that will do nothing.
        /// This exist so no crash will occur from the messenger.
        /// </summary>
        public override void Close()
        {

        }

        /// <summary>
        /// Open login modal
        /// </summary>
        private void OpenLoginModal()
        {
            ModalService.Open(this, Modal.Login);
        }

        /// <summary>
        /// Open registration modal
        /// </summary>
        private void OpenRegisterModal()
        {
            ModalService.Open(this, Modal.Register);
        }

        /// <summary>
        /// Sign out user
        /// </summary>
        private void OpenLogoutModal()
        {
            ModalService.Open(this, Modal.Logout);
        }

        /// <summary>
        /// Adds new tab either SplitFile or Merge based on selected.
        /// </summary>
        /// <param name="sidePanelType"></param>
        /// <param name="trigger"></param>
        private BatchProcessViewModel OpenBatchProcess(SidePanelType sidePanelType, string trigger)
        {
            //Dupication prevention
            var existingTab = Tabs.OfType<BatchProcessViewModel>().FirstOrDefault(x => x.Type == sidePanelType);

            if (existingTab != null)
            {
                SelectedTab = existingTab;
                return existingTab;
            }

            var vm = App.ServiceProvider.CreateInstance<BatchProcessViewModel>(this, sidePanelType);
            Tabs.Add(vm);
            SelectedTab = vm;
            var tabInfo = TrackBatchTabs(sidePanelType);
            TrackEventAsyncCommand.Execute(Event.Page.Opened(page: sidePanelType.EnumDescription(), trigger: trigger, tabInfo: tabInfo));
            return vm;
        }

        /// <summary>
        /// Creates a string with batchtabs on views.
        /// 2 motta in same view, 1 in other view = "2 tabs; 1 tabs/2 windows"
        /// 1 motta in same view, 0 in other view = "1 tabs; 0 tabs/1 windows"
        /// Does not count tabs on views that gets closed.
        /// </summary>
        /// <param name="sidePanelType"></param>
        /// <returns></returns>
        public string TrackBatchTabs(SidePanelType sidePanelType)
        {
            // Parent is this view model, because OnTabsChanged set it when the home tab was added,
            // so this counts batch tabs of every type in this window.
            int addTabsSameParentTab = Parent.Tabs.Where(t => t is BatchProcessViewModel).Count();
            // The count includes this window, so "- 1" in the result gives the number of other
            // windows.
            int addTabsWindows = MultipleWindowManager.Current.OpenWindows.Count();
            int addTabsInOtherParentTab = 0;

            foreach (var item in MultipleWindowManager.Current.OpenWindows)
            {
                if (item != null)
                {
                    // This also counts the matching tab in this window, including the one just
                    // opened, which the "- 1" in the result takes back off.
                    addTabsInOtherParentTab += item.ViewModel?.Tabs.Count(t => t is BatchProcessViewModel tab && tab.Type == sidePanelType) ?? 0;
                }
            }

            // With two windows, one new Merge tab here and one Merge tab in the other window, this
            // gives "1 tabs;1 tabs/1 windows".
            return $"{addTabsSameParentTab} tabs;{addTabsInOtherParentTab - 1} tabs/{addTabsWindows - 1} windows";
        }

        public void TryOpenBatch(SidePanelType sidePanelType, string[] files)
        {
            var tab = OpenBatchProcess(sidePanelType, "context-menu");
            // Files are not queued into a batch tab that is already processing; the existing tab
            // is still selected.
            if (tab == null || tab?.EditingToolStatusType == EditingToolStatusType.IsProcessing)
                return;
            tab.AddFilesToListAsync(files);
        }

        /// <summary>
        /// Open a file through a filedialog
        /// </summary>
        /// <param name="trigger"></param>
        private void OpenFileDialog(string trigger)
        {
            // A null result means the dialog was cancelled.
            var filePath = GetDocumentForOpen().OpenFileDialogAction();
            if (filePath != null)
            {
                TryOpenPDF(filePath, Path.GetFileName(filePath), trigger);
            }
        }

        /// <summary>
        /// Requests view model to represent document.
        /// Try open PDF in parent viewmodel, this means
        /// the source file may be different from where this
        /// method is executed from. Might use current filepath
        /// but might also use a new tab with a new view model.
        /// Goal with this implementation is to prevent open
        /// the same PDF filepath twice in this runtime.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <param name="trigger"></param>
        public void TryOpenPDF(string filePath, string fileName, string trigger)
        {
            var document = GetDocumentForOpen();

            // These locals are filled by the duplicate check callback and read later by the
            // success callback, so the check must run before the success callback.
            ITabWindow currentWindow = null;
            DocumentViewModel currentDocument = null;

            document.TryOpenPDF(filePath, fileName, trigger, succeeded =>
            {
                if (succeeded)
                {
                    ContinueOpenDocument(document, currentWindow, currentDocument);
                }
                else
                {
                    // A failed open disposes the view model here because it was never added to
                    // Tabs.
                    document.Dispose();
                }
            },
            () => CheckIsDocumentOpened(filePath, out currentWindow, out currentDocument));
        }

        private DocumentViewModel GetDocumentForOpen()
        {
            var vmArray = Tabs.OfType<DocumentViewModel>().ToArray();

            // The Length check compares against int.MaxValue, so a new DocumentViewModel is
            // created unless that many document tabs are open.
            return vmArray.Length >= int.MaxValue
                ? SelectedTab as DocumentViewModel ?? vmArray.LastOrDefault()
                : App.ServiceProvider.CreateInstance<DocumentViewModel>(this);
        }

        private bool CheckIsDocumentOpened(string filePath, out ITabWindow currentWindow, out DocumentViewModel currentDocument)
        {
            currentDocument = null;
            currentWindow = null;
            //Look through all opened windows, and tabs to see if file path is already opened.
            foreach (var w in MultipleWindowManager.Current.OpenWindows)
            {
                if (w != null)
                {
                    // currentWindow is set for every window visited; it only matters when a match
                    // is found, and the break then leaves it on the matching window.
                    currentWindow = w;

                    var vm = w.ViewModel;

                    if (vm != null)
                    {
                        // A tab whose view is not built yet (not shown since it was opened) still
                        // holds its file in NewDocumentToOpen.
                        currentDocument = vm.Tabs.OfType<DocumentViewModel>().FirstOrDefault(x =>
                            string.Equals((x.CurrentOpenedDocument ?? x.NewDocumentToOpen).FilePath, filePath, StringComparison.OrdinalIgnoreCase));

                        if (currentDocument != null) break;
                    }
                }
            }

            return currentDocument != null;
        }

        private void ContinueOpenDocument(DocumentViewModel document, ITabWindow currentWindow, DocumentViewModel currentDocument)
        {
            if (currentDocument != null)
            { //We dont want to dispose the only doc within this tab
                // The new view model is disposed only when it is not the tab already showing the
                // file.
                if (currentDocument != document) document.Dispose();

                // The existing tab is selected in its own window, which may be a different window
                // from this one.
                currentWindow.ViewModel.SelectedTab = currentDocument;
                currentWindow.Activate();
            }
            else
            {
                Tabs.Add(document);
                SelectedTab = document;
            }
        }

        /// <summary>
        /// Closed tab will be removed here, tabs should be closed by
        /// sending a message like: Send(this, MessengerEnum.DocClosed);
        /// which will trigger this message receiver.
        /// At the end the tab is added to an recently closed tab list.
        /// </summary>
        /// <param name="message"></param>
        private void TabClosed(MessengerNotification message)
        {
            if (message.Sender is TabViewModelBase tab && message.Type == MessengerEnum.DocClosed)
            {
                RemoveTab(tab);
            }
        }

        public void RemoveTab(TabViewModelBase tab)
        {
            if (SelectedTab == tab)
            {
                // A neighbour is chosen while the tab is still in the list; removing it first
                // would make IndexOf return -1.
                int idx = Tabs.IndexOf(tab);
                if (idx > 0)
                {
                    // The previous tab is preferred; with the home tab fixed at index 0, closing
                    // the first document tab falls back to Home.
                    SelectedTab = Tabs[idx - 1]; // Select previous
                } else if (idx > -1 && Tabs.Count > 1)
                {
                    SelectedTab = Tabs[idx + 1]; // Select next
                } else
                {
                    // Only reached when the tab is not in this list, or is the only tab.
                    SelectedTab = null;
                }
            }

            if (tab is DocumentViewModel doc)
            {
                // The viewer reference is cleared before removal; SetActiveDocument only
                // deactivates or activates a viewer that is set.
                doc.PDFViewControl = null;
            }

            Tabs.Remove(tab);

            // Close window if tabs is below 2, meaning there is no tab to show except home
            if (Tabs.Count < 2 && MultipleWindowManager.Current.OpenWindows.Count > 1)
            {
                TryCloseWindow(continuation: true);
            }

        }

        private void OpenLink(string uri)
        {
            _utilitiesService.OpenLink(new Uri(uri));
        }

        private void CloseTab(TabViewModelBase tab)
        {
            tab.Close();
        }

        /// <summary>
        /// 1: If there is no make changes, or unsaved documents.
        /// 2: Looping for unsaved changes and cancel working on any task.
        /// 3: Final nag screen if user have processed lots of documents
        ///    in diffrent tabs, and then closes the window.
        /// </summary>
        /// <param name="continuation"></param>
        /// <returns></returns>
        public bool TryCloseWindow(bool continuation = false)
        {
            // The array snapshot is needed because the loop below can close tabs, which changes
            // Tabs.
            TabViewModelBase[] docs = Tabs.OfType<TabViewModelBase>().ToArray();

            // If no document with changes, and no background process is running, close wndow without user confirmation
            if (docs.All(doc
                // Detect if tab is document with changes
                => doc is not DocumentViewModel { IsDocChanged: true }
                    // Detect if tab is batch with list of tasks running (probably converting)
                    && doc is not BatchProcessViewModel { EditingToolStatusType: EditingToolStatusType.IsProcessing }))
            {
                // All tabs are safe to discard, continue closing
                return ContinueClosing(continuation);
            }

            // Process changed documents and background tasks
            // in the order they were opened
            foreach (var doc in Tabs.OfType<TabViewModelBase>().Reverse())
            {
                if (doc is DocumentViewModel document)
                {
                    if (document.IsDocChanged
                        // Modal already opened or document changes already saved/contined closing after modal
                        && !document.IsChangedDocDiscardedOrSaved)
                    {
                        SelectedTab = document;
                        // Closing the modal without the primary or secondary button leaves the
                        // flag unset, so the whole window close is abandoned.
                        ModalService.Open(this, Modal.SaveDocument, null, result =>
                        {
                            if (result == CloseReason.SecondaryButton)
                            {
                                // Discard changes
                                document.ClosePDF();
                                document.IsChangedDocDiscardedOrSaved = true;
                                TryCloseWindow(true);
                            }
                            else if (result == CloseReason.ClosingButton)
                            {
                                // Save changes; a failed save keeps IsDocChanged and stops the close.
                                document.SaveFile();
                                if (document.IsDocChanged) return;
                                document.IsChangedDocDiscardedOrSaved = true;
                                TryCloseWindow(true);
                            }
                        });

                        return true; //Messagebox shown
                    }

                    if (document.EditingToolStatusType == EditingToolStatusType.IsProcessing
                        && !document.IsChangedDocDiscardedOrSaved)
                    {
                        SelectedTab = document;
                        ModalService.Open(this, Modal.CancelOperation, null, result =>
                        {
                            if (result == CloseReason.ClosingButton)
                            {
                                ((EditingToolViewModelBase)document.SidePanel)?.CancelAllConversions();

                                // The same flag also marks the cancel-operation prompt as handled,
                                // so each document is asked at most once.
                                document.IsChangedDocDiscardedOrSaved = true;
                                TryCloseWindow(continuation: true);
                            }
                        });
                        return true; //Messagebox shown
                    }

                    // Reached for unchanged, idle documents, and for changed ones already
                    // discarded or saved.
                    document.ClosePDF();
                }
                else if (doc is BatchProcessViewModel batchProcess)
                {
                    if (batchProcess.EditingToolStatusType == EditingToolStatusType.IsProcessing)
                    {
                        SelectedTab = batchProcess;
                        ModalService.Open(this, Modal.CancelOperation, null, result =>
                        {
                            if (result == CloseReason.ClosingButton)
                            {
                                batchProcess.SidePanel?.CancelAllConversions();
                                // A cancelled batch tab is closed so the next pass does not find
                                // it processing again.
                                batchProcess.Close();
                                TryCloseWindow(continuation: true);
                            }
                        });
                        return true; //Messagebox shown
                    }
                    else
                    {
                        batchProcess.SidePanel?.CancelAllConversions();
                        batchProcess.Close();
                        // Idle batch tabs are closed one at a time, re-entering this method after
                        // each one.
                        TryCloseWindow(continuation: true);
                        return true;
                    }
                }
            }

            // Last step before closing
            return ContinueClosing(continuation);
        }

        private bool ContinueClosing(bool continuation = false)
        {
            // The survey shows only when both the processed-document limit and the day limit are
            // reached; resetting the counter and date first keeps the next pass through here from
            // showing it again.
            if (Settings.Default.DocumentsProcessed >= Settings.Default.NpsProcessLimit
                && Settings.Default.NpsLastAsked.DaysElapsedUntilToday() >= Settings.Default.NpsDayLimit)
            {
                Settings.Default.DocumentsProcessed = 0;
                Settings.Default.NpsLastAsked = DateTime.Now;
                Settings.Default.Save();
                ModalService.Open(this, Modal.Nps, null, result =>
                {
                    // Any result, including dismissing the survey, still closes the window.
                    CanCloseWindow = true;
                    TryCloseWindow(true);
                });
                return true; //Nps modalview currently shown
            }

            if (!CanCloseWindow)
            {
                // CanCloseWindow is still false only on the first completed pass, so the Closed
                // event is tracked once.
                TrackEventCommand.Execute(Event.App.Closed(language: TranslationSource.MyLanguage));
            }

            //Win close
            CanCloseWindow = true;

            if (continuation)
            {
                // Only continued calls send CloseWindow; a direct first call returns false and the
                // caller lets its own close go ahead.
                MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseWindow));
            }

            return false; //Nps eval complete
        }

        private void OpenAbout(string trigger = null)
        {
            ModalService.Open(this, Modal.About, trigger);
        }

        private void OpenFeedbackWindow(string trigger = null)
        {
            ModalService.Open(this, Modal.SendFeedback, trigger);
        }

        private void OpenLanguageSelectorWindow(string trigger = null)
        {
            ModalService.Open(this, Modal.LanguageSelector, trigger);
        }
    }
}
