/*
 * Annotation tool kinds with implicit values, from None (0) to Image (11).
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public enum LightEditingAnnotationType
    {
        None, Pan, Select, Pencil, FreeHighlighter, TextHighlighter, Rectangle, Ellipse, Line, Arrow, Text, Image
    }
}
