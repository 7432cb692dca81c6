using System.Windows.Controls;

namespace Obvabex.Application.Views;

/// <summary>
/// Interaction logic for GridFloatingPanelView.xaml
/// </summary>
public partial class GridFloatingPanelView : UserControl
{
    public GridFloatingPanelView()
    {
        // Loads the panel's XAML layout.
        InitializeComponent();
    }
}
