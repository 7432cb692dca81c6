using System.Windows.Controls;

namespace Obvabex.Modules.LightEditing.Views
{
    /// <summary>
    /// Interaction logic for ShapePropertiesAnnotationView.xaml
    /// </summary>
    public partial class ShapePropertiesAnnotationView : UserControl
    {
        public ShapePropertiesAnnotationView()
        {
            InitializeComponent();
        }
    }
}
