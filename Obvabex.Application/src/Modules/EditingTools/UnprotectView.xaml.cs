/*
 * Code-behind for the unlock panel. It copies each password edit into the view model's
 * unprotection data, and when the grid unloads it turns off validation and clears the stored
 * password.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obvabex.Application.Modules.EditingTools;

public partial class UnprotectView : UserControl
{
    public UnprotectView()
    {
        InitializeComponent();
    }
    
    private void Grid_Unloaded(object sender, RoutedEventArgs e)
    {
        var unprotectViewModel = (UnprotectViewModel)DataContext;
        unprotectViewModel.UnprotectionData.DisableValidation();
        // The null check covers unloading before any password was typed.
        unprotectViewModel.UnprotectionData.Password?.Clear();
    }
    
    private void Password_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext != null)
        {
            ((UnprotectViewModel)DataContext).UnprotectionData.Password = ((PasswordBox)sender).SecurePassword;
        }
    }
}
