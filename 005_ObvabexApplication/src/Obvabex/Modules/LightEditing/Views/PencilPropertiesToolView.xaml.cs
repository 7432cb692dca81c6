using System.Windows.Controls;

namespace Obvabex.Modules.LightEditing.Views
{
    /// <summary>
    /// Interaction logic for PencilPropertiesToolView.xaml
    /// </summary>
    public partial class PencilPropertiesToolView : UserControl
    {
        public PencilPropertiesToolView()
        {
            InitializeComponent();
        }
    }
}
