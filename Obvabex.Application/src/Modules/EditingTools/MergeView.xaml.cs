/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obvabex.Application.Modules.EditingTools
{
    public partial class MergeView : UserControl
    {
        public MergeView()
        {
            InitializeComponent();
        }
    }
}
