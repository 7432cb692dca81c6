/*
 * Code-behind for ShapePropertiesToolView; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing;

public partial class ShapePropertiesToolView : UserControl
{
    public ShapePropertiesToolView()
    {
        InitializeComponent();
    }
}
