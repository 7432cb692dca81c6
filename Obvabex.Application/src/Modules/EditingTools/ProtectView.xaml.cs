/*
 * Hosts the protection panel and copies each PasswordBox's SecurePassword into the view model's
 * ProtectionData whenever the user types, because a PasswordBox does not expose its password
 * through data binding.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace Obvabex.Application.Modules.EditingTools
{
    public partial class ProtectView : UserControl
    {
        public ProtectView()
        {
            InitializeComponent();
        }

        private void PasswordReTyped_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // A null DataContext skips the copy, and any non-null DataContext must be a
            // ProtectViewModel or the cast throws.
            if (DataContext != null)
            {
                ((ProtectViewModel)DataContext).ProtectionData.PasswordReTyped = ((PasswordBox)sender).SecurePassword;
            }
        }

        private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                ((ProtectViewModel)DataContext).ProtectionData.Password = ((PasswordBox)sender).SecurePassword;
            }
        }
    }
}
