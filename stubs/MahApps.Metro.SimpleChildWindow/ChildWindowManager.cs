// Stands in for MahApps.Metro.SimpleChildWindow.ChildWindowManager (package not served here).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow;

public static class ChildWindowManager
{
    /// <summary>
    /// Shows the child window in the container and completes when it is closed.
    /// </summary>
    public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog, Panel container)
    {
        return window.ShowChildWindowAsync<object>(dialog, container);
    }

    /// <summary>
    /// Shows the child window in the container and returns the result it was closed with
    /// (default when that result is not a <typeparamref name="TResult"/>).
    /// </summary>
    public static async Task<TResult> ShowChildWindowAsync<TResult>(this Window window, ChildWindow dialog, Panel container)
    {
        ArgumentNullException.ThrowIfNull(dialog);
        ArgumentNullException.ThrowIfNull(container);

        var result = await dialog.Show(container);
        return result is TResult value ? value : default;
    }
}
