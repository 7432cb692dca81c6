using System.Windows.Controls;

namespace Obvabex.Application.Views;

/// <summary>
/// Interaction logic for FloatingPanelView.xaml
/// </summary>
public partial class FloatingPanelView : UserControl
{
    public FloatingPanelView()
    {
        // Loads the panel's XAML layout.
        InitializeComponent();
    }
}
