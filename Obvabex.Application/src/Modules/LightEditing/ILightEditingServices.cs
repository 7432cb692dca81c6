/*
 * Bundles the pencil, highlighter, shape and text tool services as settable properties.
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public interface ILightEditingServices
    {
        IPencilService PencilService { get; set; }
        IHighlighterService HighlighterService { get; set; }
        IShapeService ShapeService { get; set; }
        ITextService TextService { get; set; }
    }
}
