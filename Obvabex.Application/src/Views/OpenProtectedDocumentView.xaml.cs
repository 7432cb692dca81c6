/*
 * Code-behind for the password prompt of a protected PDF. It wires the view model's Close callback
 * to close this child window with the given result, pushes the typed password into the view model,
 * and turns validation on when initialized and off when the grid unloads.
 */
using MahApps.Metro.SimpleChildWindow;
using Obvabex.Application.Models;
using Obvabex.Application.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obvabex.Application.Views
{
    /// <summary>
    /// Interaction logic for OpenProtectedDocumentView.xaml
    /// </summary>
    public partial class OpenProtectedDocumentView
    {
        private OpenProtectedFileViewModel ViewModel => this.DataContext as OpenProtectedFileViewModel;

        public OpenProtectedDocumentView(PdfDocumentModel protectedDoc)
        {
            InitializeComponent();
            
            // ViewModel is read right after InitializeComponent, so the XAML must supply an
            // OpenProtectedFileViewModel DataContext or this line throws.
            ViewModel.Close = closedBy =>
            {
                this.Close(closedBy);
            };

            ViewModel.ProtectedPdfDoc = protectedDoc;
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                // The SecurePassword is copied on every change because the PasswordBox value is
                // pushed from code-behind here rather than bound.
                ViewModel.UnprotectionData.Password = (sender as PasswordBox)?.SecurePassword;
            }
        }

        private void OpenProtectedDocumentView_OnInitialized(object sender, EventArgs e)
        {
            ViewModel.UnprotectionData.EnableValidation();
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnprotectionData.DisableValidation();
        }
    }
}
