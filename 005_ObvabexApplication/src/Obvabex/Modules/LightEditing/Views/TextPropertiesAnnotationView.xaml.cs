using System.Windows.Controls;

namespace Obvabex.Modules.LightEditing.Views
{
    /// <summary>
    /// Interaction logic for TextPropertiesAnnotationView.xaml
    /// </summary>
    public partial class TextPropertiesAnnotationView : UserControl
    {
        public TextPropertiesAnnotationView()
        {
            InitializeComponent();
        }
    }
}
