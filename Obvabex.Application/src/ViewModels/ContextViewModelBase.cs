/*
 * Base class that gives view models the session, tracking and modal services as read-only
 * properties. It also provides two commands that pass an analytics event to the tracking service:
 * one calls TrackAsync, the other Track. Derived classes call TrackEventAsyncCommand.Execute
 * directly.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Services;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.ViewModels
{
    public abstract class ContextViewModelBase : ViewModelBase
    {
        public ContextViewModelBase(ISessionService sessionService, ITrackingService trackingService, IModalService modalService)
        {
            Context = sessionService;
            TrackingService = trackingService;
            ModalService = modalService;

            TrackEventAsyncCommand = new RelayCommand<AnalyticsEvent>(TrackEventAsync);
            TrackEventCommand = new RelayCommand<AnalyticsEvent>(TrackEvent);
        }

        public ISessionService Context { get; }
        public ITrackingService TrackingService { get; }
        public IModalService ModalService { get; }

        public RelayCommand<AnalyticsEvent> TrackEventAsyncCommand { get; }
        public RelayCommand<AnalyticsEvent> TrackEventCommand { get; }

        /// <summary>
        /// Calls TrackAsync without awaiting it or keeping what it returns, so the command returns
        /// straight away.
        /// </summary>
        private void TrackEventAsync(AnalyticsEvent analyticsEvent)
        {
            TrackingService.TrackAsync(analyticsEvent);
        }

        private void TrackEvent(AnalyticsEvent analyticsEvent)
        {
            TrackingService.Track(analyticsEvent);
        }
    }
}
