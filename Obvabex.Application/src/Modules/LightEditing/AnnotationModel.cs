using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The style of the current tool or of the selected annotation, passed between the toolbar and
    /// the viewer. For text the font size travels as StrokeThickness.
    /// </summary>
    public class AnnotationModel
    {
        public LightEditingAnnotationType AnnotationType { get; set; }
        public SolidColorBrush StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
        public SolidColorBrush FillColor { get; set; }
        public bool IsMultipleAnnotation { get; set; }
        public string AttachmentFilePath { get; set; }
    }
}
