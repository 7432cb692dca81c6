/*
 * Code-behind for the extract view; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.GridView;

public partial class ExtractView : UserControl
{
    public ExtractView()
    {
        InitializeComponent();
    }
}
