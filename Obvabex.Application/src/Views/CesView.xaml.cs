using System.Windows.Controls;

namespace Obvabex.Application.Views;

/// <summary>
/// The customer-effort survey shown in place of a tool panel (CesViewModel, via DataTemplate).
/// </summary>
public partial class CesView : UserControl
{
    public CesView()
    {
        InitializeComponent();
    }
}
