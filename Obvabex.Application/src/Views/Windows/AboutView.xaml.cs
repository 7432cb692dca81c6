using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Views.Windows;

/// <summary>
/// About window; bound to the locator's MainViewModel.
/// </summary>
public partial class AboutView : ChildWindow
{
    public AboutView()
    {
        InitializeComponent();
    }
}
