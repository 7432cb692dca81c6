using MahApps.Metro.SimpleChildWindow;

namespace Obvabex.Application.Views.Modals;

/// <summary>
/// Modal asking to make the app the default PDF reader; bound to the locator's
/// DefaultReaderViewModel.
/// </summary>
public partial class DefaultReaderWindowView : ChildWindow
{
    public DefaultReaderWindowView()
    {
        InitializeComponent();
    }
}
