using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The saved pencil tool settings.
    /// </summary>
    public class PencilModel
    {
        public SolidColorBrush StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
    }
}
