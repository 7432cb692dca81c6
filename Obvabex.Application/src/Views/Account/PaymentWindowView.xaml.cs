using System;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;
using ObvaBex.Desktop.Auth.Services;
using Obvabex.Application.Services;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Views.Account
{
	/// <summary>
	/// In-app checkout (opened only when WebView2 is available): shows the payment page and, once
	/// it returns to the redirect address, refreshes the session and closes.
	/// </summary>
	public partial class PaymentWindowView : ChildWindow
	{
		private const string RedirectUrl = "http://127.0.0.1:44350/";

		public PaymentWindowView()
		{
			InitializeComponent();
		}

		private async void PaymentWindowView_OnLoaded(object sender, RoutedEventArgs e)
		{
			var authenticationService = App.ServiceProvider.GetRequiredService<IAuthenticationService>();
			PaymentWebView.Source = await authenticationService.GetPaymentAppLink(RedirectUrl, true);
		}

		private async void PaymentWebView_OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			if (!e.Uri.StartsWith(RedirectUrl, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			// The payment page has finished: the session is refreshed to pick up the new status.
			e.Cancel = true;
			await App.ServiceProvider.GetRequiredService<ISessionService>().UpdateAuthenticationStateAsync();
			((AccountViewModel)DataContext).CloseCommand.Execute(null);
		}
	}
}
