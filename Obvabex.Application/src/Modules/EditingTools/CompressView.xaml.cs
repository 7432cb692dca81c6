/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.EditingTools
{
    public partial class CompressView : UserControl
    {
        public CompressView()
        {
            InitializeComponent();
        }
    }
}
