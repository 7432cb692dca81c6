/*
 * Bundles the pencil, highlighter, shape and text tool services handed to the constructor into one
 * object, so a consumer takes a single dependency. The properties stay settable, so any of them
 * can be replaced after construction.
 */
namespace Obvabex.Application.Modules.LightEditing
{
    public class LightEditingServices : ILightEditingServices
    {
        public LightEditingServices(IPencilService pencilService, IHighlighterService highlighterService, IShapeService shapeService, ITextService textService)
        {
            PencilService = pencilService;
            HighlighterService = highlighterService;
            ShapeService = shapeService;
            TextService = textService;
        }

        public IPencilService PencilService { get; set; }
        public IHighlighterService HighlighterService { get; set; }
        public IShapeService ShapeService { get; set; }
        public ITextService TextService { get; set; }
    }
}
