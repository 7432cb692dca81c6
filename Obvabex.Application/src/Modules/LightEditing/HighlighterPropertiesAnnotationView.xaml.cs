/*
 * Code-behind for a WPF user control. Its constructor only calls InitializeComponent, which loads
 * and wires up the control's XAML markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// Interaction logic for HighlighterPropertiesAnnotationView.xaml
    /// </summary>
    public partial class HighlighterPropertiesAnnotationView : UserControl
    {
        public HighlighterPropertiesAnnotationView()
        {
            InitializeComponent();
        }
    }
}
