using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Views.Windows;

/// <summary>
/// Language selector; bound to the locator's LanguageSelectorViewModel.
/// </summary>
public partial class LanguageSelectorWindowView : ChildWindow
{
    public LanguageSelectorWindowView()
    {
        InitializeComponent();
    }
}
