// Stands in for MahApps.Metro.Controls.WindowCommands (package not served here).
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls;

/// <summary>
/// The row of buttons shown in a <see cref="MetroWindow"/>'s title bar, laid out left to right.
/// </summary>
public class WindowCommands : ItemsControl
{
    static WindowCommands()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowCommands), new FrameworkPropertyMetadata(typeof(WindowCommands)));
    }
}
