using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Views.Windows;

/// <summary>
/// Log-out confirmation; bound to the locator's AccountViewModel.
/// </summary>
public partial class LogoutWindowView : ChildWindow
{
    public LogoutWindowView()
    {
        InitializeComponent();
    }
}
