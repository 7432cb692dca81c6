using System.Windows.Controls;

namespace Obvabex.Application.Controls.Tabs;

/// <summary>
/// Raised before the kept content presenter of a removed tab is dropped.
/// </summary>
public class RemovingPresenterEventArgs : EventArgs
{
    public RemovingPresenterEventArgs(ContentPresenter presenter)
    {
        Presenter = presenter;
    }

    public ContentPresenter Presenter { get; }
}
