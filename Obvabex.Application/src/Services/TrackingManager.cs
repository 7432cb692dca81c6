/*
 * Turns the active annotation tool into a single analytics event and runs it through the given
 * command. Each annotation type maps to its event with a fixed tool label and the "toolbar"
 * source. Colors are passed as strings to the matching service to get a color type. Thickness is
 * either cast straight to int or mapped to a thickness type, depending on the tool. An annotation
 * type that is not listed sends nothing.
 */
using GalaSoft.MvvmLight.Command;
using Obvabex.Application.Modules.LightEditing;
using Obvabex.Desktop.Services;
using ObvaBex.Desktop.Tracking;

namespace Obvabex.Application.Services;

public static class TrackingManager
{
    public static void TrackAnnotationEvent(AnnotationModel currentTool, RelayCommand<AnalyticsEvent> command)
    {
        switch (currentTool.AnnotationType)
        {
            case LightEditingAnnotationType.Pencil:
                // The pen thickness is cast directly, so 2.7 truncates to 2, while the color goes
                // through the pencil service.
                command.Execute(Event.Annotation.PenUsed("pen", "toolbar", (int)PencilService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), (int)currentTool.StrokeThickness, false, ""));
                break;
            case LightEditingAnnotationType.FreeHighlighter:
                // Unlike the pen, the highlighter thickness is mapped to a thickness type before
                // the cast.
                command.Execute(Event.Annotation.HighlighterUsed("free-highlighter", "toolbar", (int)HighlighterService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), (int)HighlighterService.GetSelectedStrokeThicknessType(currentTool.StrokeThickness), false, ""));
                break;
            case LightEditingAnnotationType.TextHighlighter:
                // The text highlighter sends 0 in the thickness position.
                command.Execute(Event.Annotation.HighlighterUsed("text-highlighter", "toolbar", (int)HighlighterService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), 0, false, ""));
                break;
            case LightEditingAnnotationType.Rectangle:
                // The fill color and the stroke color are both passed through
                // GetSelectedStrokeColorType.
                command.Execute(Event.Annotation.ShapeUsed("rectangle", "toolbar", (int)ShapeService.GetSelectedStrokeColorType(currentTool.FillColor.ToString()), (int)ShapeService.GetSelectedStrokeThicknessType(currentTool.StrokeThickness), (int)ShapeService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), false, ""));
                break;
            case LightEditingAnnotationType.Ellipse:
                command.Execute(Event.Annotation.ShapeUsed("ellipse", "toolbar", (int)ShapeService.GetSelectedStrokeColorType(currentTool.FillColor.ToString()), (int)ShapeService.GetSelectedStrokeThicknessType(currentTool.StrokeThickness), (int)ShapeService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), false, ""));
                break;
            case LightEditingAnnotationType.Line:
                // Lines and arrows send the None fill type instead of a looked-up fill color.
                command.Execute(Event.Annotation.ShapeUsed("line", "toolbar", (int)ShapeSelectableFillColorType.None, (int)ShapeService.GetSelectedStrokeThicknessType(currentTool.StrokeThickness), (int)ShapeService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), false, ""));
                break;
            case LightEditingAnnotationType.Arrow:
                command.Execute(Event.Annotation.ShapeUsed("arrow", "toolbar", (int)ShapeSelectableFillColorType.None, (int)ShapeService.GetSelectedStrokeThicknessType(currentTool.StrokeThickness), (int)ShapeService.GetSelectedStrokeColorType(currentTool.StrokeColor.ToString()), false, ""));
                break;
            case LightEditingAnnotationType.Text:
                // StrokeColor is looked up as the foreground color, and StrokeThickness is cast to
                // int as with the pen.
                command.Execute(Event.Annotation.TextUsed("text", "toolbar", (int)TextService.GetSelectedForegroundColorType(currentTool.StrokeColor.ToString()), (int)currentTool.StrokeThickness, false, ""));
                break;
            case LightEditingAnnotationType.Image:
                // Images send no color or thickness values.
                command.Execute(Event.Annotation.ImageUsed("image", "toolbar", false, ""));
                break;
        }
    }
}
