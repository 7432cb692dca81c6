/*
 * Manages the prompt and the bar that invite the user to set the app as the default reader.
 * ShowDefaultReaderBar is computed from the association manager, the saved setting and a local
 * flag. It is re-raised when the app is activated and after the association is set. Choosing the
 * reader marks the association, closes the child window and tracks the trigger. Dismissing the bar
 * and closing the modal with the checkbox ticked each persist a setting so the prompt stays
 * hidden.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Messenger;
using Obvabex.Application.Properties;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Tracking;
using System;
using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.ViewModels
{
    public class DefaultReaderViewModel : ContextViewModelBase
    {
        public DefaultReaderViewModel(
            ISessionService sessionService,
            ITrackingService trackingService,
            IModalService modalService) : base(sessionService, trackingService, modalService)
        {
            SetDefaultReaderCommand = new RelayCommand<string>(SetDefaultReader);
            CloseDefaultReaderBarCommand = new RelayCommand(CloseDefaultReaderBar);
            CloseDefaultReaderCommand = new RelayCommand(CloseDefaultReader);

            // Application.Current can be null; in that case no activation handler is attached and
            // the bar is not re-evaluated on activation.
            System.Windows.Application application = System.Windows.Application.Current;
            if (application != null)
            {
                application.Activated += OnApplicationActivated;
            }
        }

        private void OnApplicationActivated(object sender, EventArgs e)
        {
            // Invalidates the association manager and re-raises visibility each time the app
            // becomes active.
            FileAssociationManager.Invalidate();
            RaisePropertyChanged(nameof(ShowDefaultReaderBar));
        }

        public RelayCommand CloseDefaultReaderBarCommand { get; }
        public RelayCommand<string> SetDefaultReaderCommand { get; }
        public RelayCommand CloseDefaultReaderCommand { get; }

        private bool _showDefaultReaderBar = true;
        public bool ShowDefaultReaderBar
        {
            // The local flag only matters when the association is supported, is not already the
            // user's choice, and the saved setting still allows the bar. For example, when
            // IsUserChoice is true the getter returns false even though the field starts as true.
            get => FileAssociationManager.IsUserChoice || !FileAssociationManager.IsSupported || !Settings.Default.ShowDefaultReaderBar ? false : _showDefaultReaderBar;
            set => Set(ref _showDefaultReaderBar, value);
        }

        private bool _dontShowDefaultReaderModalAgain;
        public bool DontShowDefaultReaderModalAgain
        {
            get => _dontShowDefaultReaderModalAgain;
            set => Set(ref _dontShowDefaultReaderModalAgain, value);
        }

        private void CloseDefaultReader()
        {
            // The setting is saved only when the checkbox is ticked. Otherwise this just closes
            // the window.
            if (DontShowDefaultReaderModalAgain)
            {
                Settings.Default.ShowDefaultReaderWindow = false;
                Settings.Default.Save();
            }

            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
        }

        /// <summary>
        /// The trigger string is used only in the tracking event. Visibility is re-raised right
        /// after the association is set so the bar hides.
        /// </summary>
        private void SetDefaultReader(string trigger)
        {
            FileAssociationManager.SetUserChoice();
            RaisePropertyChanged(nameof(ShowDefaultReaderBar));
            MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
            TrackEventAsyncCommand.Execute(Event.App.SetDefault(trigger));
        }

        private void CloseDefaultReaderBar()
        {
            // The setting is persisted so the bar stays hidden across restarts. Writing the
            // property also raises change notification for the current binding.
            Settings.Default.ShowDefaultReaderBar = false;
            Settings.Default.Save();

            ShowDefaultReaderBar = false;
        }
    }
}
