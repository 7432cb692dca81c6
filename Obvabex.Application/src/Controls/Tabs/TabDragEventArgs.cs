using System.Windows;

namespace Obvabex.Application.Controls.Tabs;

/// <summary>
/// Raised when a tab is dragged outside the bounds of its window.
/// </summary>
public class TabDragEventArgs : RoutedEventArgs
{
    public TabDragEventArgs(RoutedEvent routedEvent, object source, object tab, Point cursorPosition, Point relativePosition)
        : base(routedEvent, source)
    {
        Tab = tab;
        CursorPosition = cursorPosition;
        RelativePosition = relativePosition;
    }

    /// <summary>
    /// The cursor position in screen coordinates.
    /// </summary>
    public Point CursorPosition { get; }

    /// <summary>
    /// The cursor position relative to the dragged tab item.
    /// </summary>
    public Point RelativePosition { get; }

    /// <summary>
    /// The dragged item (the tab's view model).
    /// </summary>
    public object Tab { get; }
}
