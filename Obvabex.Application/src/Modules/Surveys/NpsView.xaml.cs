/*
 * Code-behind for the NPS child window. Send asks the bound NpsViewModel to track the score and
 * closes even when the DataContext is another type, while Close sends nothing. The two buttons
 * close with different CloseReason values.
 */
using System.Windows;
using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Modules.Surveys
{
    public partial class NpsView : ChildWindow
    {
        public NpsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends the chosen score and closes with ClosingButton.
        /// </summary>
        private void SendButton_OnClick(object sender, RoutedEventArgs e)
        {
            (DataContext as NpsViewModel)?.SendScore();
            Close(CloseReason.ClosingButton);
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close(CloseReason.CloseButton);
        }
    }
}
