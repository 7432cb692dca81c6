/*
 * Code-behind for a WPF user control with no logic beyond calling InitializeComponent to load its
 * XAML markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// Interaction logic for HighlighterPropertiesToolView.xaml
    /// </summary>
    public partial class HighlighterPropertiesToolView : UserControl
    {
        public HighlighterPropertiesToolView()
        {
            InitializeComponent();
        }
    }
}
