using System.Windows.Controls;

namespace Obvabex.Modules.LightEditing.Views
{
    /// <summary>
    /// Interaction logic for ShapePropertiesToolView.xaml
    /// </summary>
    public partial class ShapePropertiesToolView : UserControl
    {
        public ShapePropertiesToolView()
        {
            InitializeComponent();
        }
    }
}
