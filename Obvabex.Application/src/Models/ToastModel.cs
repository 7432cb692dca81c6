using System;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;

namespace Obvabex.Application.Models
{
    /// <summary>
    /// A toast shown by the ProcessingViewModel of the tab that sends it.
    /// </summary>
    public class ToastModel
    {
        private const ToastTypeEnum StateFlags = ToastTypeEnum.Info | ToastTypeEnum.Warning | ToastTypeEnum.Error | ToastTypeEnum.Success;

        public string HeaderText { get; set; }
        public string ParagraphText { get; set; }
        public string ActionText { get; set; }
        public Action ToastAction { get; set; }
        public bool ShowActualProgress { get; set; }
        public ToastTypeEnum ToastType { get; set; }

        /// <summary>
        /// The status part of ToastType: Info, Warning, Error or Success.
        /// </summary>
        public ToastTypeEnum State => ToastType & StateFlags;

        /// <summary>
        /// Without a sender the toast goes to the home tab of the last active window.
        /// </summary>
        public void Show(object sender = null)
        {
            sender ??= MultipleWindowManager.Current.LastActiveWindow?.ViewModel;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new MessengerNotification<ToastModel>(sender, this, MessengerEnum.OpenToastWindow));
        }

        public static void ShowSimpleError(string message)
        {
            ShowSimpleError(null, message);
        }

        public static void ShowSimpleError(object sender, string message)
        {
            new ToastModel
            {
                ParagraphText = message,
                ToastType = ToastTypeEnum.OneLine | ToastTypeEnum.Error
            }.Show(sender);
        }
    }
}
