// Stands in for GongSolutions.Wpf.DragDrop.Utilities.VisualTreeExtensions (package not served here).
using System.Windows;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop.Utilities;

public static class VisualTreeExtensions
{
    /// <summary>
    /// The first descendant of type <typeparamref name="T"/> in the visual tree (depth first), or
    /// null.
    /// </summary>
    public static T GetVisualDescendent<T>(this DependencyObject d) where T : DependencyObject
    {
        if (d == null)
        {
            return null;
        }

        var count = VisualTreeHelper.GetChildrenCount(d);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(d, i);
            if (child is T found)
            {
                return found;
            }

            var descendant = child.GetVisualDescendent<T>();
            if (descendant != null)
            {
                return descendant;
            }
        }

        return null;
    }
}
