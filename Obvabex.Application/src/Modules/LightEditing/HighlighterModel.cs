using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The saved highlighter tool settings.
    /// </summary>
    public class HighlighterModel
    {
        public HighlighterType HighlighterType { get; set; }
        public SolidColorBrush StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
    }
}
