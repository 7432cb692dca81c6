/*
 * Code-behind for TextPropertiesToolView; it only loads the view's markup.
 */
using System.Windows.Controls;

namespace Obvabex.Application.Modules.LightEditing;

public partial class TextPropertiesToolView : UserControl
{
    public TextPropertiesToolView()
    {
        InitializeComponent();
    }
}
