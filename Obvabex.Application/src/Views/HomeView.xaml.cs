/*
 * Keeps the home view's all-documents toggle selected at startup and after sign-in by listening on
 * the default messenger for boolean notifications.
 */
using System.Windows.Controls;
using Obvabex.Application.Messenger;
using GalaSoft.MvvmLight.Messaging;

namespace Obvabex.Application.Views
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    public partial class HomeView : UserControl
    {
        public HomeView()
        {
            this.InitializeComponent();
            this.AllDocumentsButton.IsChecked = true;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification<bool>>(this, this.NotificationMessageReceived);
        }

        private void NotificationMessageReceived(MessengerNotification<bool> notificationMessage)
        {
            if (notificationMessage.Type == MessengerEnum.AuthenticationChanged)
            {
                // Only a true AuthenticationChanged payload reselects the toggle. A false one
                // leaves the current choice as it is.
                if (notificationMessage.Content)
                {
                    this.AllDocumentsButton.IsChecked = true;
                }
            }
        }
    }
}
