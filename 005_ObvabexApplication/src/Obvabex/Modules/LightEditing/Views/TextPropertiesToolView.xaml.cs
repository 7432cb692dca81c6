using System.Windows.Controls;

namespace Obvabex.Modules.LightEditing.Views
{
    /// <summary>
    /// Interaction logic for TextPropertiesToolView.xaml
    /// </summary>
    public partial class TextPropertiesToolView : UserControl
    {
        public TextPropertiesToolView()
        {
            InitializeComponent();
        }
    }
}
