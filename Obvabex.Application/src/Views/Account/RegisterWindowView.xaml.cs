/*
 * Code-behind for the registration child window. The constructor subscribes to boolean messenger
 * notifications and fills the footer with the terms text. When authentication changes, the handler
 * clears the password box and swaps in a fresh register model with validation enabled. Each
 * password edit is copied into the register model as a secure string, and closing the window
 * unregisters it from the messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Helpers;
using Obvabex.Application.Messenger;
using Obvabex.Application.ViewModels;
using Obvabex.Translations;

namespace Obvabex.Application.Views.Account
{
	public partial class RegisterWindowView : ChildWindow
	{
		public RegisterWindowView()
		{
			InitializeComponent();

			// Subscribe to messenger
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<MessengerNotification<bool>>(this, NotificationMessageReceived);

			// The keys privacy and terms are paired with the privacy-policy and terms link
			// resources.
			TextBlockLinks.SetFormattedText(Footer, Resource.SignUp_TermsAndConditions, new Dictionary<string, string>()
			{
				{
					"privacy", Resource.Link_PrivacyPolicy
				},
				{
					"terms", Resource.Link_Terms
				}
			});
		}

		#region Event handlers

		private void RegisterWindowView_OnInitialized(object sender, EventArgs e)
		{
			((AccountViewModel) DataContext).RegisterModel.EnableValidation();
		}

		private void RegisterWindowView_Closing(object sender, CancelEventArgs e)
		{
			// Drops all of this window's messenger registrations, so authentication notifications
			// stop reaching it once it is closing.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
		}

		#endregion // Event handlers

		private void NotificationMessageReceived(MessengerNotification<bool> notificationMessage)
		{
			if (notificationMessage.Type == MessengerEnum.AuthenticationChanged)
			{
				this.AnotherPasswordTextBox.SecurePassword.Clear();
				this.AnotherPasswordTextBox.Password = string.Empty;
				var viewModel = (AccountViewModel)DataContext;
				// The replacement model starts fresh, so validation has to be enabled again; the
				// initialized handler only did this for the first model.
				viewModel.RegisterModel = new Models.RegisterModel();
				viewModel.RegisterModel.EnableValidation();
			}
		}

		private void AnotherPasswordTextBox_OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			// Password events can fire while no view model is attached, and the cast would then
			// fail.
			if (DataContext != null)
			{
				((AccountViewModel) DataContext).RegisterModel.Password = ((System.Windows.Controls.PasswordBox)sender).SecurePassword;
			}
		}

		private void CloseButton_OnClick(object sender, RoutedEventArgs e)
		{
			Close(CloseReason.SelfClosing);
		}
	}
}
