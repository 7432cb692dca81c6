/*
 * Code-behind for the upsell child window, whose only behaviour is closing itself when its close
 * button is clicked.
 */
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Views.Account
{
	public partial class UpsellWindowView : ChildWindow
	{
		public UpsellWindowView()
		{
			InitializeComponent();
		}

		#region Event handlers

		private void CloseButton_OnClick(object sender, RoutedEventArgs e)
		{
			Close(CloseReason.SelfClosing);
		}
		#endregion // Event handlers
	}
}
