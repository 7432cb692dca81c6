using System.Windows;
using System.Windows.Media;

namespace Obvabex.Application.Helpers;

public static class VisualTreeExtensions
{
    /// <summary>
    /// Starts at the parent, so the child itself is never returned. Returns null at the root.
    /// </summary>
    public static T? FindParentOfType<T>(DependencyObject child)
        where T : DependencyObject
    {
        //get parent item
        var parentObject = child;

        do
        {
            // use the visual tree to get the parent
            parentObject =  VisualTreeHelper.GetParent(parentObject);

            var parent = parentObject as T;

            // parent of the requested type found
            if (parent != null) return parent;

        } while (parentObject != null);

        return null;
    }

    /// <summary>
    /// Depth-first search. A subtree is entered only through children that are not T, so a T whose
    /// name differs is skipped along with everything below it. An empty name returns the first T; a
    /// null parent gives null.
    /// </summary>
    public static T? FindChildByName<T>(this DependencyObject? parent, string? childName)
       where T : DependencyObject
    {
        // Confirm parent is valid.
        if (parent == null) return null;

        T? foundChild = default;

        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            // If the child is not of the request child type child
            if (child as T == null)
            {
                // recursively drill down the tree
                foundChild = FindChildByName<T>(child, childName);

                // If the child is found, break so we do not overwrite the found child. 
                if (foundChild != null) break;
            }
            else if (!string.IsNullOrEmpty(childName))
            {
                // If the child's name is set for search
                if (child is not FrameworkElement frameworkElement || frameworkElement.Name != childName) continue;

                // if the child's name is of the request name
                foundChild = (T)child;
                break;
            }
            else
            {
                // child element found.
                foundChild = (T)child;
                break;
            }
        }

        return foundChild;
    }
}
