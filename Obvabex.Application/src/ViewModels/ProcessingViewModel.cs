/*
 * Keeps the toast state for one tab and exposes it for binding. It listens on the messenger for
 * open, close and tab-selection notifications. An open notification from its own parent stores the
 * toast and marks it visible and unread. A close notification clears it, and a tab-selection
 * notification only clears the unread flag. The close and action commands hide the toast, and the
 * action command first runs the toast's callback.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using ObvaBex.Desktop.Auth;
using System;
using System.Net.Http;
using System.Windows;

namespace Obvabex.Application.ViewModels
{
    public class ProcessingViewModel : ViewModelBase
    {
        /// <summary>
        /// Compared against each notification's sender to pick out this tab's messages, and read by
        /// IsToastUnread for the tab's selection. With a null parent, notifications whose sender is
        /// null pass these sender checks.
        /// </summary>
        private readonly TabViewModelBase _parent;

        private ToastModel _toastModelObject;
        private bool _isToastVisible;
        private bool _isToastUnread;

        public ProcessingViewModel()
            : this(null)
        {

        }

        public ProcessingViewModel(TabViewModelBase parent)
        {
            _parent = parent;
            CloseCommand = new RelayCommand(Close);
            ToastActionCommand = new RelayCommand(ToastAction);
            // Two message types are registered, and each goes to the matching ToastModelChanged
            // overload.
            MessengerInstance.Register<MessengerNotification<ToastModel>>(this, ToastModelChanged);
            MessengerInstance.Register<MessengerNotification>(this, ToastModelChanged);
        }

        #region Properties

        public ToastModel ToastModelObject
        {
            get
            {
                return _toastModelObject;
            }
            // No change notification is raised here, so the open handler raises ToastModelObject
            // and ToastState itself after assigning.
            private set
            {
                _toastModelObject = value;
            }
        }

        public ToastTypeEnum ToastState
        {
            get
            {
                // Reports NoAction while no toast is stored, for example after a close
                // notification.
                return ToastModelObject?.State ?? ToastTypeEnum.NoAction;
            }
        }

        public bool HasProgressBar
        {
            get
            {
                return ToastModelObject != null && ToastModelObject.ToastType.HasFlag(ToastTypeEnum.ProgressBar);
            }
        }

        public bool IsToastVisible
        {
            get
            {
                return _isToastVisible;
            }
            set
            {
                Set(ref _isToastVisible, value);
            }
        }

        /// <summary>
        /// Unread only while the toast is visible and its tab is not selected; reading this
        /// dereferences the parent, so a parentless instance throws here unless a shown progress
        /// bar short-circuits it.
        /// </summary>
        public bool IsToastUnread
        {
            get
            {
                // A shown progress-bar toast counts as unread even on the selected tab. For
                // example, with the toast visible, the unread flag set and the tab selected, this
                // is false unless the toast has a progress bar.
                return (HasProgressBar && _isToastVisible) || (_isToastUnread && _isToastVisible && !_parent.IsSelected);
            }
            set
            {
                Set(ref _isToastUnread, value);
            }
        }

        #endregion

        #region ToastActions

        private void ToastModelChanged(MessengerNotification<ToastModel> notificationMessage)
        {
            if (notificationMessage.Sender == _parent && notificationMessage.Type == MessengerEnum.OpenToastWindow)
            {
                ToastModelObject = notificationMessage.Content;
                // Visibility is set before the unread flag. The IsToastUnread change event then
                // reads _isToastVisible as true; in the other order, bindings would read false and
                // never be told again.
                IsToastVisible = true;
                IsToastUnread = true;
                RaisePropertyChanged("ToastState");
                RaisePropertyChanged("ToastModelObject");
            }
        }

        private void ToastModelChanged(MessengerNotification notificationMessage)
        {
            // && binds tighter than ||. A close with a null sender therefore reaches only the main
            // view model's instance, while any other close must come from this tab.
            if ((notificationMessage.Sender == null && _parent is MainViewModel || notificationMessage.Sender == _parent) && notificationMessage.Type == MessengerEnum.CloseToastWindow)
            {
                ToastModelObject = null;
                IsToastVisible = false;
                IsToastUnread = false;
                RaisePropertyChanged("ToastState");
            }
            else if (notificationMessage.Sender == _parent && notificationMessage.Type == MessengerEnum.TabSelectionChanged)
            {
                // Selecting the tab marks the toast read but leaves it visible.
                IsToastUnread = false;
            }
        }

        public RelayCommand CloseCommand { get; }

        /// <summary>
        /// Only hides the toast. ToastModelObject stays set, so ToastState still reports the last
        /// state.
        /// </summary>
        public void Close()
        {
            IsToastVisible = false;
            IsToastUnread = false;
        }

        public RelayCommand ToastActionCommand { get; }

        private void ToastAction()
        {
            ToastModelObject.ToastAction?.Invoke();
            Close();
        }

        #endregion
    }
}
