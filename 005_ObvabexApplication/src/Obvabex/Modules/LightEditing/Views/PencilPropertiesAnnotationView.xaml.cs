using System.Windows.Controls;

namespace Obvabex.Modules.LightEditing.Views
{
    /// <summary>
    /// Interaction logic for PencilPropertiesAnnotationView.xaml
    /// </summary>
    public partial class PencilPropertiesAnnotationView : UserControl
    {
        public PencilPropertiesAnnotationView()
        {
            InitializeComponent();
        }
    }
}
