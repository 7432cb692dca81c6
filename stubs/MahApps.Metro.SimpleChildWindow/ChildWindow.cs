// Stands in for MahApps.Metro.SimpleChildWindow.ChildWindow (package not served here).
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow;

/// <summary>
/// A dialog shown inside a panel of its owner window, over the window's content (see
/// Themes/Generic.xaml), until <see cref="Close"/> is called.
/// </summary>
public class ChildWindow : ContentControl
{
    private Panel _container;
    private TaskCompletionSource<object> _closed;

    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(object),
        typeof(ChildWindow), new PropertyMetadata(null));

    static ChildWindow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
    }

    public object Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
    }

    /// <summary>
    /// Raised before the window closes; setting Cancel keeps it open.
    /// </summary>
    public event EventHandler<CancelEventArgs> Closing;

    /// <summary>
    /// Closes the window with the given result, which the awaited show call returns. False when a
    /// Closing handler cancelled.
    /// </summary>
    public bool Close(object result = null)
    {
        var args = new CancelEventArgs();
        Closing?.Invoke(this, args);
        if (args.Cancel)
        {
            return false;
        }

        _container?.Children.Remove(this);
        _container = null;
        var closed = _closed;
        _closed = null;
        closed?.TrySetResult(result);
        return true;
    }

    internal Task<object> Show(Panel container)
    {
        _closed = new TaskCompletionSource<object>();
        _container = container;
        if (!container.Children.Contains(this))
        {
            container.Children.Add(this);
        }

        Focus();
        return _closed.Task;
    }
}
