/*
 * Opens modals by raising messenger messages instead of showing windows directly, and records a
 * tracking event for each open whose modal has a description. Passing a callback picks the
 * two-button path: header, message and button texts go to a quick modal (or the NPS window), and
 * the callback gets the close reason. Without a callback, the modal is mapped to a view type and a
 * child-window message is sent. TryShowModalOrContinue builds on Open, asking for confirmation
 * only when a condition holds and mapping the close reason to a continue or a cancel action.
 */
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using ObvaBex.Desktop.Tracking;
using System.Windows;
using Event = ObvaBex.Desktop.Tracking.Event;

namespace Obvabex.Application.Services;

public class ModalService : IModalService
{
    /// <summary>
    /// Injected tracker; Open uses it on every call before any message is sent.
    /// </summary>
    private readonly ITrackingService _trackingService;

    public ModalService(ITrackingService trackingService)
    {
        _trackingService = trackingService;
    }

    public void Open(object sender, Models.Modal modal, string? trigger = null, Action<CloseReason>? callback = null)
    {
        // Forwards with a null target, so the receiver gets no specific target.
        Open(sender, null, modal, trigger, callback);
    }

    public void Open(object sender, object? target, Models.Modal modal, string? trigger = null, Action<CloseReason>? callback = null)
    {
        // Tracking runs before either switch, so an open is recorded even when the view switch
        // below throws.
        var modalDescription = modal.EnumDescription();
        if (modalDescription != null)
        {
            _trackingService.Track(Event.Modal.Opened(modalDescription, trigger));
        }

        if (callback != null)
        {
            // Nps is sent to its own window and every other modal uses the generic two-action
            // window.
            var messengerEnum = modal == Models.Modal.Nps ? MessengerEnum.OpenNpsWindow : MessengerEnum.OpenQuickModalTwoActionWindow;
            // Modals without a case here, Nps among them, send a null ModalInfo, so the receiver
            // must handle that.
            var modalInfo = modal switch
            {
                Models.Modal.UpdateAvailable => GetUpdateAvailableInfo(),
                Models.Modal.Unprotect => new ModalInfo
                {
                    Header = Obvabex.Translations.Resource.UnprotectWindow_Header,
                    Message = Obvabex.Translations.Resource.UnprotectWindow_Message,
                    PrimaryButtonText = Obvabex.Translations.Resource.Allow,
                    SecondaryButtonText = Obvabex.Translations.Resource.Cancel
                },
                Models.Modal.SaveDocument => new ModalInfo
                {
                    Header = Obvabex.Translations.Resource.CancelWindow_Header,
                    Message = Obvabex.Translations.Resource.CancelWindow_Message,
                    PrimaryButtonText = Obvabex.Translations.Resource.CancelWindow_SaveAndClose,
                    SecondaryButtonText = Obvabex.Translations.Resource.CancelWindow_Close
                },
                Models.Modal.CancelOperation => new ModalInfo
                {
                    Header = Obvabex.Translations.Resource.CancelOperationModal_Header,
                    Message = Obvabex.Translations.Resource.CanelOperationModal_Description,
                    PrimaryButtonText = Obvabex.Translations.Resource.Close,
                    SecondaryButtonText = Obvabex.Translations.Resource.Back
                },
                Models.Modal.CloseSplit => new ModalInfo
                {
                    Header = Obvabex.Translations.Resource.CloseSplitModal_Header,
                    Message = Obvabex.Translations.Resource.CloseSplitModal_Description,
                    PrimaryButtonText = Obvabex.Translations.Resource.Close,
                    SecondaryButtonText = Obvabex.Translations.Resource.Cancel
                },
                _ => null,
            };

            var messengerModal = new MessengerNotificationAction<object, CloseReason>(sender, messengerEnum, modalInfo, callback);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(messengerModal);
            // Returning here keeps callback modals away from the view switch, so a modal missing
            // from it does not throw on this path.
            return;
        }

        // Only reached without a callback, so a modal not listed here throws
        // NotSupportedException. For example, Nps opened without a callback throws after it has
        // been tracked.
        var view = modal switch
        {
            Models.Modal.About => typeof(Obvabex.Application.Views.Windows.AboutView),
            Models.Modal.DefaultReader => typeof(Obvabex.Application.Views.Modals.DefaultReaderWindowView),
            Models.Modal.LanguageSelector => typeof(Obvabex.Application.Views.Windows.LanguageSelectorWindowView),
            Models.Modal.Login => typeof(Obvabex.Application.Views.Account.LoginWindowView),
            Models.Modal.Register => typeof(Obvabex.Application.Views.Account.RegisterWindowView),
            Models.Modal.Payment => typeof(Obvabex.Application.Views.Account.PaymentWindowView),
            Models.Modal.Upsell => typeof(Obvabex.Application.Views.Account.UpsellWindowView),
            Models.Modal.Logout => typeof(Obvabex.Application.Views.Windows.LogoutWindowView),
            Models.Modal.SendFeedback => typeof(Obvabex.Application.Views.Windows.SendFeedbackWindowView),
            Models.Modal.TwoFactorAuth => typeof(Obvabex.Application.Views.Account.TwoFactorAuthView),
            _ => throw new NotSupportedException()
        };

        var messenger = new MessengerNotification<Type>(sender, target, view, MessengerEnum.OpenChildWindow);
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(messenger);
    }

    /// <summary>
    /// Builds a new ModalInfo on each call, picking one of two text and image layouts at random.
    /// </summary>
    private ModalInfo GetUpdateAvailableInfo()
    {
        var headerStr = string.Empty;
        var headerImg = string.Empty;
        var messageStr = string.Empty;
        var messageImg = string.Empty;
        // NextDouble returns a value in [0, 1), so each branch is taken about half the time. For
        // example, 0.73 gives variant 1 with the image beside the message, and 0.21 gives variant
        // 2 with the image beside the header.
        if (Random.Shared.NextDouble() >= 0.5)
        {
            headerStr = Obvabex.Translations.Resource.UpdateAvailable_Header1;
            headerImg = string.Empty;
            messageStr = Obvabex.Translations.Resource.UpdateAvailable_Message1;
            messageImg = "Rocket-24";
        }
        else
        {
            headerStr = Obvabex.Translations.Resource.UpdateAvailable_Header2;
            headerImg = "Rocket-24";
            messageStr = Obvabex.Translations.Resource.UpdateAvailable_Message2;
            messageImg = string.Empty;
        }
        return new ModalInfo
        {
            Header = headerStr,
            HeaderImage = headerImg,
            Message = messageStr,
            MessageImage = messageImg,
            PrimaryButtonText = Obvabex.Translations.Resource.UpdateApp,
            SecondaryButtonText = Obvabex.Translations.Resource.Dismiss,
            WindowWidth = 568
        };
    }

    /// <summary>
    /// A null condition counts as false, so the modal is skipped and the code continues straight
    /// away. In that case falseConditionAction, if given, runs in place of action, never both.
    /// </summary>
    public void TryShowModalOrContinue(object sender, Models.Modal modal, object? target = null, string? trigger = null, Func<bool>? condition = null, Action? action = null, Action? cancelAction = null, Action? falseConditionAction = null)
    {
        if (condition != null && condition())
        {
            // Starts as true, so any close reason the switch does not name, through the default
            // case, runs cancelAction.
            bool stayOnPage = true;

            Open(sender, target, modal, null, (result) =>
            {
                switch (result)
                {
                    // Only the primary button counts as confirming and runs action; clicking outside
                    // or closing from code keeps the user on the page.
                    case CloseReason.ClosingButton:
                        stayOnPage = false;
                        break;

                    case CloseReason.OutSideAreaClick:
                    case CloseReason.CloseMethod:
                        stayOnPage = true;
                        break;

                    default:
                        break;
                }

                // Exactly one of cancelAction or action runs per close, and both may be null.
                if (stayOnPage)
                {
                    cancelAction?.Invoke();
                }
                else
                {
                    action?.Invoke();
                }
            });
        }
        else
        {
            if (falseConditionAction is not null)
            {
                falseConditionAction();
            }
            else
            {
                action?.Invoke();
            }
        }
    }
}
