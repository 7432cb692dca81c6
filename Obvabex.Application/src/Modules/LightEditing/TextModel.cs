using System.Windows.Media;

namespace Obvabex.Application.Modules.LightEditing
{
    /// <summary>
    /// The saved text tool settings.
    /// </summary>
    public class TextModel
    {
        public SolidColorBrush ForegroundColor { get; set; }
        public double FontSize { get; set; }
    }
}
