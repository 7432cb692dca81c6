/*
 * Code-behind for PencilPropertiesToolView; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing;

public partial class PencilPropertiesToolView : UserControl
{
    public PencilPropertiesToolView()
    {
        InitializeComponent();
    }
}
