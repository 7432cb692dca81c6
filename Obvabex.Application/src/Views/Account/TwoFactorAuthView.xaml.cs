/*
 * Code-behind for the two-factor verification window. It limits the code field to digits both
 * while typing and when pasting. Hyperlinks open through the shell instead of inside the window.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using MahApps.Metro.SimpleChildWindow;
using ObvaBex.Desktop.Extensions;
using Obvabex.Application.ViewModels;

namespace Obvabex.Application.Views.Account
{
	public partial class TwoFactorAuthView : ChildWindow
	{
		/// <summary>
		/// Matches any run of non-digits, so pasting "12a4" is cancelled and pasting "1234" is
		/// allowed.
		/// </summary>
		private static readonly Regex _numericRegex = new("[^0-9]+", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public TwoFactorAuthView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Only the first character of each text composition is checked.
		/// </summary>
		private void VerificationCode_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Disable text input for non-numeric values
			e.Handled = !char.IsDigit(e.Text[0]);
		}

		private void VerificationCode_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			// Disable pasting for non-numeric values
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				var text = (string)e.DataObject.GetData(typeof(string));

				if (_numericRegex.IsMatch(text))
				{
					e.CancelCommand();
				}
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
			// Marking the event handled stops the window from also navigating to the link itself.
			e.Handled = true;
		}
	}
}
