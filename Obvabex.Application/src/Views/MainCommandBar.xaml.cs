/*
 * Code-behind for the window command bar. The account and login buttons pop up their context menus
 * anchored to the clicked button, and the menu item handlers here only close the menu they belong
 * to.
 */
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using Obvabex.Application.Messenger;
using Obvabex.Application.Models;
using Obvabex.Application.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Obvabex.Application.Views
{
    /// <summary>
    /// Interaction logic for MainCommandBar.xaml
    /// </summary>
    public partial class MainCommandBar : WindowCommands
    {
        public MainCommandBar()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The account and log-in buttons open their menus on a left click.
        /// </summary>
        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            // Anchoring to the sender places the menu at whichever button was clicked. The cast
            // throws if the sender is not a UIElement.
            this.AccountContextMenu.PlacementTarget = (UIElement)sender;
            this.AccountContextMenu.IsOpen = true;
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            this.LoginContextMenu.PlacementTarget = (UIElement)sender;
            this.LoginContextMenu.IsOpen = true;
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // Only closes the menu; this handler does nothing else with the login click.
            this.LoginContextMenu.IsOpen = false;
        }

        private void ResendVerificationEmail_Click(object sender, RoutedEventArgs e)
        {
            this.AccountContextMenu.IsOpen = false;
        }
    }
}
