using System.Windows.Controls;

namespace Obvabex.Application.Views;

/// <summary>
/// Interaction logic for DefaultReaderBar.xaml
/// </summary>
public partial class DefaultReaderBar : UserControl
{
    public DefaultReaderBar()
    {
        // Loads the bar's XAML layout.
        InitializeComponent();
    }
}
