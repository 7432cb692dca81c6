/*
 * Code-behind for the light editing toolbar: it shows the tool style separator only while the tool
 * style area has nonzero width.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing
{
    public partial class LightEditingToolbarView : UserControl
    {
        public LightEditingToolbarView()
        {
            InitializeComponent();
        }

        private void ToolStyle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ToolStyleSeparator.Visibility = e.NewSize.Width > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
