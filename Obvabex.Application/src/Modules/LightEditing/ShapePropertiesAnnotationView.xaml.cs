/*
 * Code-behind for ShapePropertiesAnnotationView; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing;

public partial class ShapePropertiesAnnotationView : UserControl
{
    public ShapePropertiesAnnotationView()
    {
        InitializeComponent();
    }
}
