// Stands in for MahApps.Metro.Controls.MetroWindow (package not served here).
using System.Windows;

namespace MahApps.Metro.Controls;

/// <summary>
/// A window with a command bar above its content: the bar is <see cref="TitleBarHeight"/> high
/// and shows <see cref="RightWindowCommands"/> at its right (see Themes/Generic.xaml).
/// </summary>
public class MetroWindow : Window
{
    public static readonly DependencyProperty TitleBarHeightProperty = DependencyProperty.Register(nameof(TitleBarHeight), typeof(int),
        typeof(MetroWindow), new PropertyMetadata(30));

    public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands),
        typeof(MetroWindow), new PropertyMetadata(null));

    static MetroWindow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
    }

    public int TitleBarHeight
    {
        get => (int)GetValue(TitleBarHeightProperty);
        set => SetValue(TitleBarHeightProperty, value);
    }

    public WindowCommands RightWindowCommands
    {
        get => (WindowCommands)GetValue(RightWindowCommandsProperty);
        set => SetValue(RightWindowCommandsProperty, value);
    }
}
