/*
 * Sends user feedback through IFeedbackService and reports the outcome. SubmitFeedback wraps the
 * service task in a NotifyTaskCompletion, assigns it to SubmissionCompletion and calls RunTask.
 * The property setter keeps exactly the current wrapper subscribed to
 * SubmissionCompletionOnPropertyChanged. When that wrapper's Status changes, the handler records
 * any error text, closes the child window through the messenger, and shows a success or failure
 * toast.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using Microsoft.Extensions.Logging;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.Services;
using Obvabex.Translations;
using ObvaBex.Desktop.Extensions;
using ObvaBex.Desktop.Extensions.Exceptions;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.ViewModels
{
    public class HelpViewModel : ContextViewModelBase
    {
        private readonly ILogger<HelpViewModel> _logger;
        private readonly IFeedbackService _feedbackService;
        private string _errorMessage;
        private NotifyTaskCompletion _submission;
        private FeedbackInfo _feedback;
        public RelayCommand<FeedbackInfo> SubmitFeedbackCommand { get; }

        public HelpViewModel(
            ILogger<HelpViewModel> logger, 
            IFeedbackService feedbackService, 
            ITrackingService trackingService, 
            ISessionService sessionService,
            IModalService modalService
            ) : base(sessionService, trackingService, modalService)
        {
            _logger = logger;
            _feedbackService = feedbackService;
            SubmitFeedbackCommand = new RelayCommand<FeedbackInfo>(SubmitFeedback);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => Set(ref _errorMessage, value);
        }

        public NotifyTaskCompletion SubmissionCompletion
        {
            get
            {
                if (_submission != null)
                {
                    return _submission;
                }

                // Lazily creates a wrapper over an already-completed task, so readers never see
                // null; it is subscribed like any other.
                _submission = new NotifyTaskCompletion(Task.CompletedTask);
                _submission.PropertyChanged += SubmissionCompletionOnPropertyChanged;
                return _submission;
            }
            private set
            {
                // Detaching the previous wrapper stops its late status changes from triggering
                // toasts after a newer submission replaces it.
                if (_submission != null)
                {
                    _submission.PropertyChanged -= SubmissionCompletionOnPropertyChanged;
                }

                Set(ref _submission, value);

                if (_submission != null)
                {
                     _submission.PropertyChanged += SubmissionCompletionOnPropertyChanged;
                }
            }
        }

        public FeedbackInfo Feedback
        {
            // Lazily creates an empty FeedbackInfo the first time it is read.
            get => _feedback ??= new FeedbackInfo();
            set => Set(ref _feedback, value);
        }

        private void SubmitFeedback(FeedbackInfo feedback)
        {
            // The service method is called while building the argument; assigning through the
            // property attaches the handler before RunTask is invoked.
            SubmissionCompletion = new NotifyTaskCompletion(_feedbackService.SendFeedBackAsync(feedback.Email, feedback.Text));
            SubmissionCompletion.RunTask();
        }

        private void SubmissionCompletionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _logger.LogDebug("==================================== SubmissionCompletionOnPropertyChanged " + e.PropertyName);
            // Only Status changes are acted on; other property notifications are just logged.
            if (e.PropertyName.Equals(nameof(SubmissionCompletion.Status)))
            {
                if (SubmissionCompletion.IsFaulted)
                {
                    if (SubmissionCompletion.InnerException != null)
                    {
                        // API errors show the numeric status code and reason phrase; any other
                        // exception shows its Message.
                        if (SubmissionCompletion.InnerException is ApiException ex)
                        {
                            ErrorMessage = $"Additional information: {(int)ex.StatusCode} {ex.ReasonPhrase}";
                            _logger.LogError(ex, "Error completing submission.");

                        } else
                        {
                            ErrorMessage = "Additional information: " + SubmissionCompletion.InnerException.Message;
                            _logger.LogError(ErrorMessage);
                        }

                        
                    }
                    
                    
                    // Faulted submissions close the window and show the failure toast even when
                    // InnerException is null and ErrorMessage is left unchanged.
                    MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
                    ShowSendFeedbackFailureToast();
                }
                else if (SubmissionCompletion.IsSuccessfullyCompleted)
                {
                    MessengerInstance.Send(new MessengerNotification(this, MessengerEnum.CloseChildWindow));
                    ShowSendFeedbackSuccessfulToast();
                }
            }
        }

        private void ShowSendFeedbackSuccessfulToast()
        {
            var toast = new ToastModel
            {
                HeaderText = Resource.SendFeedback_ToastSuccessful_Header,
                ParagraphText = Resource.SendFeedback_ToastSuccessful_Paragraph,
                ToastType = ToastTypeEnum.Success | ToastTypeEnum.TwoLine,
            };
            toast.Show();
        }

        private void ShowSendFeedbackFailureToast()
        {
            var toast = new ToastModel
            {
                HeaderText = Resource.SendFeedback_ToastFailure_Header,
                ParagraphText = Resource.SendFeedback_ToastFailure_Paragraph,
                ToastType = ToastTypeEnum.Error | ToastTypeEnum.TwoLine,
            };
            toast.Show();
        }
    }
}
