/*
 * Code-behind for TextPropertiesAnnotationView; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing;

public partial class TextPropertiesAnnotationView : UserControl
{
    public TextPropertiesAnnotationView()
    {
        InitializeComponent();
    }
}
