using System.Windows.Controls;

namespace Obvabex.Application.Controls.Tabs;

/// <summary>
/// Raised once a tab item container has been prepared for its item, so the container can be
/// adjusted (for example given another style).
/// </summary>
public class ContainerOverrideEventArgs : EventArgs
{
    public ContainerOverrideEventArgs(object model, TabItem tabItem)
    {
        Model = model;
        TabItem = tabItem;
    }

    public object Model { get; }

    public TabItem TabItem { get; }
}
