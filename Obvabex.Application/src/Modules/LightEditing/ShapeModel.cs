/*
 * Holds a shape tool's saved settings: the shape, its fill and stroke brushes, and its stroke
 * width, which ShapeService stores under the key Shape.
 */
using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The saved shape tool settings.
    /// </summary>
    public class ShapeModel
    {
        public ShapeType ShapeType { get; set; }
        public SolidColorBrush FillColor { get; set; }
        public SolidColorBrush StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
    }
}
