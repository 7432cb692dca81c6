/*
 * Code-behind for the log-in child window: enables validation on the bound LoginModel at
 * initialization and copies the password into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Views.Account
{
	/// <summary>
	/// Log-in form; bound to the locator's AccountViewModel like the other account windows.
	/// </summary>
	public partial class LoginWindowView : ChildWindow
	{
		public LoginWindowView()
		{
			InitializeComponent();
		}

		private void LoginWindowView_OnInitialized(object sender, EventArgs e)
		{
			((AccountViewModel)DataContext).LoginModel.EnableValidation();
		}

		/// <summary>
		/// PasswordBox offers no bindable password, so each change is copied here as a
		/// SecureString.
		/// </summary>
		private void PasswordTextBox_OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			if (DataContext != null)
			{
				((AccountViewModel)DataContext).LoginModel.Password = ((PasswordBox)sender).SecurePassword;
			}
		}
	}
}
