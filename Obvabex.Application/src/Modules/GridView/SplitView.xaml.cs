/*
 * Code-behind for the split view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.GridView;

public partial class SplitView : UserControl
{
    public SplitView()
    {
        InitializeComponent();
    }
}
