/*
 * Code-behind for PencilPropertiesAnnotationView; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing;

public partial class PencilPropertiesAnnotationView : UserControl
{
    public PencilPropertiesAnnotationView()
    {
        InitializeComponent();
    }
}
