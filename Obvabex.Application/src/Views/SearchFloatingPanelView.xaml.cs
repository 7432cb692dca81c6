using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obvabex.Application.Views;

/// <summary>
/// Interaction logic for SearchFloatingPanelView.xaml
/// </summary>
public partial class SearchFloatingPanelView : UserControl
{
    /// <summary>
    /// Initializes the SearchFloatingPanelView.
    /// </summary>
    public SearchFloatingPanelView()
    {
        InitializeComponent();

        // Focus moves to the first focusable child once loaded, so typing can start right away.
        Loaded += (sender, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }
}
