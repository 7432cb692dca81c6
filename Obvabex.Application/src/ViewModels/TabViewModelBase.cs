/*
 * Base for tab view models. It holds the parent main view model and owns a ProcessingViewModel
 * created with the tab as its parent, so toast notifications sent by this tab reach it. It exposes
 * bindable header, title, icon, pinned, selection and editing-tool status. Closing announces a doc
 * closed message with the tab as the sender.
 */
using GalaSoft.MvvmLight;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Modules.EditingTools;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.ViewModels
{
    public abstract class TabViewModelBase : ContextViewModelBase
    {
        #region Fields

        /// <summary>
        /// The setter raises no change notification.
        /// </summary>
        protected MainViewModel _parent;
        protected ProcessingViewModel _notification;
        protected string _header;
        private string _iconStyle;
        private bool _isPinned;
        private bool _isSelected;
        private EditingToolStatusType _editingToolStatusType;

        #endregion

        #region Ctor

        public TabViewModelBase(MainViewModel parent, ISessionService sessionService, ITrackingService trackingService, IModalService modalService)
            : base(sessionService, trackingService, modalService)
        {
            _parent = parent;
            // The tab passes itself as the notification's parent, so the sender checks in
            // ProcessingViewModel match messages sent by this tab.
            _notification = App.ServiceProvider.CreateInstance<ProcessingViewModel>(this);
        }

        #endregion

        #region Properties

        public MainViewModel Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        public ProcessingViewModel Notification
        {
            get
            {
                return _notification;
            }
            set
            {
                Set(ref _notification, value);
            }
        }

        public virtual string Header
        {
            get
            {
                return _header;
            }
            set
            {
                Set(ref _header, value);
                // Title is computed from Header, so its change is raised here. Derived classes
                // that override Title still get that change raised when Header changes.
                RaisePropertyChanged(nameof(Title));
            }
        }

        public virtual string Title
        {
            get
            {
                return Header;
            }
        }

        public string IconStyle
        {
            get
            {
                return _iconStyle;
            }
            set
            {
                Set(ref _iconStyle, value);
            }
        }

        public bool IsPinned
        {
            get
            {
                return _isPinned;
            }
            set
            {
                Set(ref _isPinned, value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // ProcessingViewModel reads this for the unread state, but setting it raises a
                // change only for IsSelected. The tab selection message is what clears the unread
                // flag.
                Set(ref _isSelected, value);
            }
        }

        public EditingToolStatusType EditingToolStatusType
        {
            get
            {
                return _editingToolStatusType;
            }
            set
            {
                Set(ref _editingToolStatusType, value);
            }
        }
        #endregion

        #region Methods

        public virtual void Close()
        {
            // Receivers such as SearchViewModel act on this only when the sender equals their own
            // parent.
            MessengerInstance.Send<MessengerNotification>(new MessengerNotification(this, MessengerEnum.DocClosed));
        }

        #endregion
    }
}
